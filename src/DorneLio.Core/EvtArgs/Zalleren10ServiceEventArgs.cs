/*
 * Carries a Zalleren10 service item's index, credential GUID and state to event handlers; all
 * three are fixed at construction.
 */
using System;
using DorneLio.Core.Entity;

namespace DorneLio.Core.EvtArgs
{
    public class Zalleren10ServiceEventArgs : EventArgs
    {
        public int IndexOfService { get; private set; }
        public Guid Zalleren10Credential { get; private set; }
        public Zalleren10ServiceState ServiceState { get; private set; }
        
		public Zalleren10ServiceEventArgs(int serviceIdx, Guid cred, Zalleren10ServiceState state)
		{
			IndexOfService = serviceIdx;
			Zalleren10Credential = cred;
			ServiceState = state;
		}
    }
}
