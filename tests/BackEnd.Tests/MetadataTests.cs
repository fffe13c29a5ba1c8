using System.IO;
using SelvaNo;
using SelvaNo.Base;
using Xunit;

namespace BackEnd.Tests
{
    public class MetadataTests
    {
        private const string CardXml = @"<?xml version=""1.0"" encoding=""utf-8""?>
<PanCards>
  <PanCard ID=""C_T_USER"" BelongTo=""Card"" Name=""T_USER"" Description=""用户"" IdField=""F_T_USER_ID"">
    <CardFields><ID>F_T_USER_ID</ID><ID>F_T_USER_NAME</ID><ID>F_T_USER_DEPT</ID></CardFields>
  </PanCard>
  <PanCardField ID=""F_T_USER_ID"" BelongTo=""Card"" ParentID=""C_T_USER"" Name=""ID"" Description=""编号"" Type=""LongInteger"" IsRecordId=""true"" />
  <PanCardField ID=""F_T_USER_NAME"" BelongTo=""Card"" ParentID=""C_T_USER"" Name=""Name"" Description=""姓名"" Type=""String"" />
  <PanCardField ID=""F_T_USER_DEPT"" BelongTo=""Card"" ParentID=""C_T_USER"" Name=""DeptName"" Description=""部门"" Type=""String"" DependentField=""F_D_DEPT_NAME"" />
  <PanCard ID=""C_D_DEPT"" BelongTo=""Card"" Name=""D_DEPT"" Description=""部门"" IdField=""F_D_DEPT_ID"">
    <CardFields><ID>F_D_DEPT_ID</ID><ID>F_D_DEPT_NAME</ID></CardFields>
  </PanCard>
  <PanCardField ID=""F_D_DEPT_ID"" BelongTo=""Card"" ParentID=""C_D_DEPT"" Name=""ID"" Description=""编号"" Type=""LongInteger"" />
  <PanCardField ID=""F_D_DEPT_NAME"" BelongTo=""Card"" ParentID=""C_D_DEPT"" Name=""Name"" Description=""名称"" Type=""String"" />
  <PanSheets ID=""S_T_USER"" BelongTo=""Card"" Name=""测试用户单"">
    <PartSheets><ID>P_T_USER</ID></PartSheets>
  </PanSheets>
  <PanPartSheets ID=""P_T_USER"" BelongTo=""Card"" ParentID=""S_T_USER"" Name=""用户"" Card=""C_T_USER"" />
</PanCards>";

        private const string RoleXml = @"<?xml version=""1.0"" encoding=""utf-8""?>
<PanRoles>
  <PanReceiptType ID=""R_T_USER"" BelongTo=""Role"" Name=""测试用户登记"" Sheet=""S_T_USER"" />
</PanRoles>";

        private static readonly object LoadLock = new object();
        private static bool Loaded;

        /// <summary>
        /// 加载示例元数据（各测试类共用同一份静态注册表）
        /// </summary>
        internal static void LoadSample()
        {
            lock (LoadLock)
            {
                if (Loaded)
                {
                    return;
                }
                string dir = Path.Combine(Path.GetTempPath(), "BackEnd.Tests.Metadata");
                Directory.CreateDirectory(dir);
                File.WriteAllText(Path.Combine(dir, "PanCard.xml"), CardXml);
                File.WriteAllText(Path.Combine(dir, "PanRole.xml"), RoleXml);
                Assert.True(PanCardStructure.LoadAllPanCardFromFile(Path.Combine(dir, "PanCard.xml")), PanBaseData.Log);
                Assert.True(PanRoleStructure.LoadAllPanRoleFromFile(Path.Combine(dir, "PanRole.xml")), PanBaseData.Log);
                Loaded = true;
            }
        }

        [Fact]
        public void LoadsCardsAndFindsThemByName()
        {
            LoadSample();
            PanCard card = PanCardStructure.GetCardByName("t_user");
            Assert.Equal("ID", card.IdField.Name);
            Assert.Equal(3, card.CardFields.Length);
            PanCardField field = PanCardStructure.GetCardFieldByName("T_USER.name");
            Assert.Equal(PanCardFieldType.String, field.Type);
            Assert.Same(card, field.Parent);
        }

        [Fact]
        public void DocTypeLeadsToItsMainCard()
        {
            LoadSample();
            Assert.Equal("T_USER", PanRoleStructure.GetDocType("测试用户登记").Sheet.GetMainPartSheet().Card.Name);
            Assert.Null(PanRoleStructure.GetDocType("没有的单据"));
        }

        [Fact]
        public void DependentFieldPathUsesOneAliasThroughout()
        {
            LoadSample();
            PanGetFieldDependPath path = new PanGetFieldDependPath();
            Assert.True(path.GetFieldPath("T_USER", "DeptName"));
            Assert.Equal("T_USER as T_USER, D_DEPT as D_DEPT_x1", path.AsCard);
            Assert.Equal("T_USER.DeptName_xID = D_DEPT_x1.ID", path.DependentPath);
            Assert.Equal("D_DEPT_x1.Name", path.FinalFieldName);
        }
    }
}
