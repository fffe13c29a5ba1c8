/*
 * Keeps EditTime on a server task current and passes the task's on/off state to
 * SystemFunction.EnableTask. Before insert and update, EditTime is set on CurrentDataObj in place.
 * After insert and update, the task is enabled only when EnableRun is "Y", and after delete it is
 * always disabled. The After hooks return EnableTask's result.
 */
using System;
using PanServerExternalFunction;
using VelnoNor.ExternalServiceInterface;
using VelnoNor.Attributes;

using PanSchema.DomainObject;


namespace ValteRen
{
    [ValteRenClass("AD_ServerTask")]
    public class AD_ServerTask : SyviVo
    {
        public bool BeforeUpdate() {
            PanSchema.DomainObject.AD_SERVERTASK s = (AD_SERVERTASK)CurrentDataObj;
            s.EditTime = DateTime.Now;
            return true;
        }
        public bool AfterUpdate() {
            PanSchema.DomainObject.AD_SERVERTASK s = (AD_SERVERTASK)CurrentDataObj;
            // Only the exact string "Y" enables the task; "y", null or any other value passes
            // false.
            return RunServerFunction.SystemFunction.EnableTask(s.ID, s.EnableRun == "Y");
        }

        public bool BeforeInsert()
        {
            PanSchema.DomainObject.AD_SERVERTASK s = (AD_SERVERTASK)CurrentDataObj;
            s.EditTime = DateTime.Now;
            return true;
        }
        public bool AfterInsert() {
            PanSchema.DomainObject.AD_SERVERTASK s = (AD_SERVERTASK)CurrentDataObj;
            return RunServerFunction.SystemFunction.EnableTask(s.ID, s.EnableRun == "Y");
        }
        public bool AfterDelete() {
            PanSchema.DomainObject.AD_SERVERTASK s = (AD_SERVERTASK)CurrentDataObj;
            return RunServerFunction.SystemFunction.EnableTask(s.ID, false);
        }
    }
}
