/*
 * Registers the server's core service objects with Spring.NET through code-based configuration:
 * each [ObjectDef] method builds one object. Dependencies are wired by calling the other
 * definition methods. Because the methods are virtual, the container can intercept those inner
 * calls and return its registered instance rather than a fresh one.
 */
using Spring.Context.Attributes;

namespace VelnoNor.Service
{
    /// <summary>
    /// 服务器端核心服务的注册（名称见 ServiceObjectFactory），均为单例
    /// </summary>
    [Configuration]
    public class ServiceConfiguration
    {
        [ObjectDef]
        public virtual AttacherServiceStubImpl AttacherServiceStub()
        {
            return new AttacherServiceStubImpl();
        }

        [ObjectDef]
        public virtual AuthorityServiceStubImpl AuthorityServiceStub()
        {
            AuthorityServiceStubImpl authorityService = new AuthorityServiceStubImpl();
            // The authority DAO is created directly with new, not taken from the container.
            authorityService.setAuthorityDao(new VelnoNor.DAL.AuthorityDaoImpl());
            return authorityService;
        }

        [ObjectDef]
        public virtual MetaServiceStubImpl MetaServiceStub()
        {
            MetaServiceStubImpl metaService = new MetaServiceStubImpl();
            // MetaServiceStub depends on both the authority and Pan stubs, so TaskManager
            // indirectly pulls in all three.
            metaService.setAuthorityService(AuthorityServiceStub());
            metaService.setPanService(PanServiceStub());
            return metaService;
        }

        [ObjectDef]
        public virtual ReportServiceStubImpl ReportServiceStub()
        {
            return new ReportServiceStubImpl();
        }

        [ObjectDef]
        public virtual SysFuncServiceStubImpl SysFuncServiceStub()
        {
            return new SysFuncServiceStubImpl();
        }

        [ObjectDef]
        public virtual TaskManager TaskManager()
        {
            TaskManager taskManager = new TaskManager();
            taskManager.setServiceStub(MetaServiceStub());
            return taskManager;
        }

        [ObjectDef]
        public virtual PanServiceStubImpl PanServiceStub()
        {
            return new PanServiceStubImpl();
        }

        [ObjectDef]
        public virtual WorkFlowService WorkFlowService()
        {
            return new WorkFlowService();
        }

        [ObjectDef]
        public virtual VelnoNor.Server.ModelService ModelService()
        {
            return new VelnoNor.Server.ModelService();
        }
    }
}
