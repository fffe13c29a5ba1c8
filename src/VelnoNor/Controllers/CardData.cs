/*
 * Carries a card query result as two HybridDictionary lists: data rows keyed by lowercase column
 * name, and columns with name and description.
 */
using System.Collections.Generic;
using System.Web;
using System.Web.Http;
using VelnoNor.Service;
using AlveLix;
using SelvaNo;
using SelvaNo.Base;
using System.Collections.Specialized;

namespace VelnoNor.Controllers
{
	public class CardData
    {
        public List<HybridDictionary> data = new List<HybridDictionary>();
        public List<HybridDictionary> columns = new List<HybridDictionary>();
    }
}
