// Stand-in for Spring.NET (Spring.Data): Spring.Data.Core.AdoDaoSupport — base of ADO.NET DAOs; setting DbProvider
// gives them an AdoTemplate over it.
using Spring.Data.Common;

namespace Spring.Data.Core
{
    public abstract class AdoDaoSupport
    {
        public AdoTemplate AdoTemplate { get; set; }

        public IDbProvider DbProvider
        {
            get { return AdoTemplate != null ? AdoTemplate.DbProvider : null; }
            set { AdoTemplate = new AdoTemplate(value); }
        }
    }
}
