using System;
using TalveLin;
using VelnoNor.ExternalServiceInterface;
using VelnoNor.Attributes;

using VelnoNor.DomainObject;


namespace ValteRen
{
    [ValteRenClass("AD_ServerTask")]
    public class AD_ServerTask : SyviVo
    {
        public bool BeforeUpdate() {
            VelnoNor.DomainObject.AD_SERVERTASK s = (AD_SERVERTASK)CurrentDataObj;
            s.EditTime = DateTime.Now;
            return true;
        }
        public bool AfterUpdate() {
            VelnoNor.DomainObject.AD_SERVERTASK s = (AD_SERVERTASK)CurrentDataObj;
            return RunServerFunction.SystemFunction.EnableTask(s.ID, s.EnableRun == "Y");
        }

        public bool BeforeInsert()
        {
            VelnoNor.DomainObject.AD_SERVERTASK s = (AD_SERVERTASK)CurrentDataObj;
            s.EditTime = DateTime.Now;
            return true;
        }
        public bool AfterInsert() {
            VelnoNor.DomainObject.AD_SERVERTASK s = (AD_SERVERTASK)CurrentDataObj;
            return RunServerFunction.SystemFunction.EnableTask(s.ID, s.EnableRun == "Y");
        }
        public bool AfterDelete() {
            VelnoNor.DomainObject.AD_SERVERTASK s = (AD_SERVERTASK)CurrentDataObj;
            return RunServerFunction.SystemFunction.EnableTask(s.ID, s.EnableRun == "Y");
        }
    }
}
