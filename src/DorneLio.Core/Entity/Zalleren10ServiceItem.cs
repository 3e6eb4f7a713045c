/*
 * A service item for a Zalleren10 credential. Its type is fixed to Zalleren10Credential and its
 * texts and credential GUID are set once in the constructor, while ServiceState and CellIdx stay
 * writable so callers can update the item in place.
 */
using DorneLio.Core.Contracts;
using System;

namespace DorneLio.Core.Entity
{
    public class Zalleren10ServiceItem : IServiceItem
	{
		public ServiceType ServiceItemType { get; private set; }
		public Zalleren10ServiceState ServiceState { get; set; }
		public string MessageHeader { get; private set; }
		public string MessageBody { get; private set; }
		public string ButtonTitle { get; private set; }
		public Guid SmartCredential { get; private set; }
		public int CellIdx{ get; set; }

		/// <summary>
		/// The icon name is the same for every instance, whatever the state.
		/// </summary>
		public string IconResourceName => "SmartKeyLight";

		public Zalleren10ServiceItem(Zalleren10ServiceState state,
                                  string msgHeader,
                                  string msgBody,
                                  string buttonTitle,
								  Guid credential)
        {
			ServiceItemType = ServiceType.Zalleren10Credential;
			ServiceState = state;
			MessageHeader = msgHeader;
			MessageBody = msgBody;
			ButtonTitle = buttonTitle;
			SmartCredential = credential;
			// Starts at -1, below any zero-based index, until a caller assigns a cell index.
			CellIdx = -1;
        }
	}
}
