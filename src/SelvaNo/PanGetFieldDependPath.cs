/*
 * Walks a card field's DependentField chain and turns it into SQL pieces: aliased card names for a
 * from clause, join conditions linking each hop, and the qualified name of the final field.
 * GetFieldPath must run before DependentPath, AsCard and FinalFieldName mean anything. Results
 * accumulate in the instance and the alias counter is never reset, so a second GetFieldPath call
 * appends to the first one's output. Each hop after the first card gets an alias of the form
 * "Card_xN", numbered from 1.
 */
using System.Xml.Serialization;
using System.Collections.Specialized;
using System.Text;

namespace SelvaNo
{
    /// <summary>
    /// 取得卡片的指定依赖字段，以及相应的关系字符串
    /// </summary>
    public class PanGetFieldDependPath
    {
        private const string DependentPostfix = "_xID";
        /// <summary>
        /// Only the string overload of GetFieldPath sets this; the field overload leaves it "".
        /// </summary>
        string IDField = "";

        /// <summary>
        /// 指定依赖关系的id字段
        /// </summary>
        public string IDFieldFullName
        {
            get
            {
                return IDField;
            }
        }

        /// <summary>
        /// 调用GetFieldPath方法后，返回卡片之间的关系
        /// </summary>
        public string DependentPath
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                foreach (string dep in _DependentPath)
                {
                    // Joins the conditions with " and ", e.g. two links give "A.X_xID = B_x1.ID
                    // and B_x1.Y_xID = C_x2.ID".
                    sb.Append((sb.Length == 0 ? "" : " and ") + dep);
                }
                return sb.ToString();
            }
        }


        /// <summary>
        /// 调用GetFieldPath方法后，返回连接的卡片依赖关系列表
        /// </summary>
        public string AsCard
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                foreach (string asCard in _AllCards)
                {
                    // Joins the "Card as Alias" entries with ", " for use in a from clause.
                    sb.Append((sb.Length == 0 ? "" : ", ") + asCard);
                }
                return sb.ToString();
            }
        }


        /// <summary>
        /// 指定依赖关系对应的卡片名称
        /// </summary>
        string _FinalFieldName = "";

        /// <summary>
        /// 指定依赖关系对应的卡片名称
        /// </summary>
        public string FinalFieldName
        {
            get
            {
                return _FinalFieldName;
            }
        }


        /// <summary>
        /// 根据指定字段，生成卡片之间的关系，调用后，其他属性才有意义
        /// </summary>
        /// <param name="Field"></param>
        /// <returns></returns>
        public bool GetFieldPath(SelvaNo.Base.PanCardField Field)
        {
            if (Field != null)
            {
                // The starting card is aliased under its own name.
                DealField(Field, ((Base.PanCard)Field.Parent).Name);
                return true;
            }
            return false;
        }

        /// <summary>
        /// 根据指定卡片名和字段名，生成卡片之间的关系，调用后，其他属性才有意义
        /// </summary>
        /// <param name="Field"></param>
        /// <returns></returns>
        public bool GetFieldPath(string CardName, string FieldName)
        {
            Base.PanCard fieldOwnerCard = PanCardStructure.GetCardByName(CardName);
            if (fieldOwnerCard != null)
            {
                // Records the owner card's ID column as "Card.IdField", using the card's stored
                // name rather than the argument's spelling.
                IDField = fieldOwnerCard.Name + "." + fieldOwnerCard.IdField.Name;
                Base.PanCardField Field = fieldOwnerCard.GetFieldByName(FieldName);
                if (Field != null)
                {
                    DealField(Field, fieldOwnerCard.Name);
                    return true;
                }
            }
            return false;
        }
        private bool HasDependent = false; //是否具有依赖关系

        StringCollection _DependentPath = new StringCollection();

        StringCollection _AllCards = new StringCollection();

        /// <summary>
        /// 取得并生成依赖字段的连接路径关系
        /// </summary>
        /// <param name="Field"></param>
        /// <param name="CardName"></param>
        private void DealField(Base.PanCardField Field, string CardName)
        {
            Base.PanCard fieldOwnerCard = (Base.PanCard)Field.Parent;
            Base.PanCardField dependentField = Field.DependentField;
            // The first entry is "Card as Card"; later ones pair the real card name with its
            // numbered alias.
            _AllCards.Add(fieldOwnerCard.Name + " as " + CardName);
            if (dependentField != null)
            {
                HasDependent = true;
                Base.PanCard dependentFieldOwnerCard = (Base.PanCard)dependentField.Parent;
                // Pre-increment makes the first dependent alias "_x1", the next "_x2", and so on.
                string dependentCardName = dependentFieldOwnerCard.Name + "_x" + (++CardCount);
                // Example: field Customer on Order depends on Name on Client, whose ID field is
                // ID. This adds "Order.<group main field>_xID = Client_x1.ID" and then recurses
                // into Name under alias Client_x1.
                _DependentPath.Add(CardName + "." + Field.GetDependentGroupMainField().Name + "_xID = " + dependentCardName + "." + dependentFieldOwnerCard.IdField.Name);
                DealField(dependentField, dependentCardName);
            }
            else
            {
                // The qualified name reuses the last alias. In the example above CardCount is 1,
                // giving "Client_x1.Name", and a field with no dependent gives plain
                // "Order.Customer".
                _FinalFieldName = fieldOwnerCard.Name + (CardCount == 0 ? "" : "_x" + CardCount) + "." + Field.Name;
            }
        }

        /// <summary>
        /// Shared alias counter for the whole instance.
        /// </summary>
        int CardCount = 0;
    }
}
