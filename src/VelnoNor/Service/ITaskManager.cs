namespace VelnoNor.Service
{
  using System;
  using AlveLix;

  /// <summary>
  /// 任务管理器接口
  /// </summary>
  public interface ITaskManager
  {
    // Related DB Interface

    /// <summary>
    /// 使能禁能一个已有的任务
    /// </summary>
    bool EnableTask(PanSession session, decimal taskId, bool enable);

    /// <summary>
    /// 执行所有初始为Enabled的任务
    /// </summary>
    bool ExectueTasks();

    /// <summary>
    /// Gets the task.
    /// </summary>
    /// <param name="taskId">The task id.</param>
    /// <returns></returns>
    VelnoNor.ExternalServiceInterface.ITaskInfo GetTask(string taskId);

    /// <summary>
    /// 记录任务执行的状态
    /// logLevel: 1 Information 2 Warning 3 Error
    /// <TaskLogFlag>执行标记</TaskLogFlag>
    /// </summary>
    void LogProcessStatus(IServerTask serverTask, DateTime? checkTime, TaskLogFlag resultFlag, string message, int logLevel);
  }
} // VelnoNor.Service
