/*
 * Checks the card and document-type metadata loaded at start-up: a card is found by name with its
 * ID field and six fields, a qualified field name resolves to a Double field of that same card,
 * and a doc type name leads to its main card.
 */
using SelvaNo;
using SelvaNo.Base;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>卡片与单据类型元数据(005)，像程序启动那样载入随应用发布的文件</summary>
    public class MetadataTests
    {
        [Fact]
        public void LoadsCardsAndFindsThemByName()
        {
            TestApp.Start();
            // The name is given in lower case while the card is named Fund_ExpendApply, so the
            // card lookup must match regardless of case.
            PanCard card = PanCardStructure.GetCardByName("fund_expendapply");
            Assert.Equal("ID", card.IdField.Name);
            Assert.Equal(6, card.CardFields.Length);
            PanCardField field = PanCardStructure.GetCardFieldByName("Fund_ExpendApply.amount");
            Assert.Equal(PanCardFieldType.Double, field.Type);
            // Assert.Same requires the field's Parent to be the very object returned by the name
            // lookup.
            Assert.Same(card, field.Parent);
        }

        [Fact]
        public void DocTypeLeadsToItsMainCard()
        {
            TestApp.Start();
            Assert.Equal("Fund_ExpendApply", PanRoleStructure.GetDocType("支出申请").Sheet.GetMainPartSheet().Card.Name);
            // An unknown doc type name yields null rather than throwing.
            Assert.Null(PanRoleStructure.GetDocType("没有的单据"));
        }
    }
}
