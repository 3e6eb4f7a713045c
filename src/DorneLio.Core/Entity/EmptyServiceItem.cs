/*
 * A placeholder service item: its type is Unassigned and every text, including the icon name, is
 * an empty string.
 */
using DorneLio.Core.Contracts;

namespace DorneLio.Core.Entity
{
    public class EmptyServiceItem : IServiceItem
	{
        public ServiceType ServiceItemType{ get; private set; }

        public string MessageHeader => "";

        public string MessageBody => "";

        public string ButtonTitle => "";

        public string IconResourceName => "";

        public EmptyServiceItem()
		{
			ServiceItemType = ServiceType.Unassigned;
		}
	}
}
