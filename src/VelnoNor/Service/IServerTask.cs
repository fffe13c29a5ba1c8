/*
 * Extends task info with a run check that gets the session, the task manager and a check time.
 */
namespace VelnoNor.Service
{
  using System;
  using VelnoNor.ExternalServiceInterface;
  using AlveLix;

  /// <summary>
  /// 服务器任务接口
  /// </summary>
  public interface IServerTask : ITaskInfo
  {
    void CheckToRun(PanSession session, ITaskManager taskManager, DateTime checkTime);
  }
}
