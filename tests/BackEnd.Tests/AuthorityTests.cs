/*
 * Checks through the authority service that a password change is refused when the old password
 * does not match and, with the right one, writes the newly encrypted password and a fresh
 * modification time. The test user row is inserted with DesEncrypt of the old password, so the
 * service compares against that same encoding. The row is deleted in finally whatever the outcome.
 */
using System;
using AlveLix;
using PanServerExternalFunction;
using VelnoNor.FileManipuLation;
using VelnoNor.Service;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>权限服务（003 AuthorityServiceStub → 009 AuthorityDaoImpl）；需数据库</summary>
    public class AuthorityTests
    {
        [Fact]
        public void ChangePasswordNeedsTheOldPasswordAndStampsTheChange()
        {
            TestApp.Start();
            RunServerFunctionClass run = new RunServerFunctionClass();
            run.CreateAnonymousSession();
            // The session carries the code svc_pwd and the id 990000221 of the row inserted below,
            // which is the user whose password the service is asked to change.
            PanSession session = new PanSession("svc_pwd", "990000221", "改密测试", "r01", "7", "测试角色", "127.0.0.1", DateTime.Now);
            try
            {
                run.serviceStub.DomainDao.exec_sql(run.UserSession, "insert into d_user(id,code,name,password) values(990000221,'svc_pwd','改密测试','"
                    + StringDesEncryptDecrypt.DesEncrypt("123456") + "')");

                // A wrong old password must throw with 原密码错误 in the message and must leave the
                // password unchanged, which the next line proves by still changing it with 123456.
                Exception ex = Assert.ThrowsAny<Exception>(() => ServiceObjectFactory.GetAuthorityService().ChangePassword(session, "wrong", "654321"));
                Assert.Contains("原密码错误", ex.Message);
                Assert.True(ServiceObjectFactory.GetAuthorityService().ChangePassword(session, "123456", "654321"));
                // This counts only if the stored password equals DesEncrypt of the new password
                // and lastmodifiedtime lies within the last day (sysdate - 1 is one day earlier),
                // so both the value and its timestamp are checked.
                Assert.Equal(1, Convert.ToInt32(run.serviceStub.DomainDao.selectScalar(run.UserSession, "select count(*) from d_user where id=990000221 and password='"
                    + StringDesEncryptDecrypt.DesEncrypt("654321") + "' and lastmodifiedtime > sysdate - 1")));
            }
            finally
            {
                // This runs whether or not an assertion failed, so the fixed id is free again for
                // the next run.
                run.serviceStub.DomainDao.exec_sql(run.UserSession, "delete from d_user where id=990000221");
            }
        }
    }
}
