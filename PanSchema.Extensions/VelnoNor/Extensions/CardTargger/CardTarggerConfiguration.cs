/*
 * Spring.NET configuration class whose only behaviour is to write a Fatal-level log entry when the
 * container calls its PostConstruct method.
 */
using PanServerExternalFunction;
using VelnoNor.ExternalServiceInterface;
using VelnoNor.Attributes;

using PanSchema.DomainObject;

using Spring.Context.Attributes;
using Spring.Objects.Factory.Attributes;
using Common.Logging;

namespace VelnoNor.Extensions.CardTargger{
	[Configuration]
	public class CardTarggerConfiguration{

		/// <summary>
		/// One logger shared by every instance, created once with the class.
		/// </summary>
		private static readonly ILog LOG = LogManager.GetLogger(typeof(CardTarggerConfiguration));

		[PostConstruct]
		public void CardTarggerConfigurationInit() {
			CardTarggerConfiguration.LOG.Fatal("CardTarggerConfiguration-Init");
		}
	}
}
