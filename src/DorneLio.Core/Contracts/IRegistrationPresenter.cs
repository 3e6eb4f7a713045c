/*
 * Declares adding a Zalleren10 credential from text, removing and retrieving it, with the end of
 * registration signalled by CredentialRegistrationEnded.
 */
using System;
using DorneLio.Core.EvtArgs;

namespace DorneLio.Core.Contracts
{
	public interface IRegistrationPresenter
	{
		event EventHandler<ResponseEventArgs>CredentialRegistrationEnded;

		void AddZalleren10Credential(string zallerenCredential);
		void RemoveZalleren10Credential(ICredential zallerenCredential);
        ICredential RetrieveCredential();
	}
}
