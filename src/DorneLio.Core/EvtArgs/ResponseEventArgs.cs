/*
 * Carries an operation's success flag and a message key; P10CredentialRegInteractor passes an
 * empty key on success.
 */
using System;

namespace DorneLio.Core.EvtArgs
{
    public class ResponseEventArgs : EventArgs
    {
        public bool CompletedOk { get; private set; }
        public string ErrorMesgKey { get; private set; }
        
		public ResponseEventArgs(bool status, string errMesgKey)
		{
			CompletedOk = status;
			ErrorMesgKey = errMesgKey;
		}
    }
}
