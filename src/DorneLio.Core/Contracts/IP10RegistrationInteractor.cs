/*
 * Declares Zalleren10 credential registration: an async start whose outcome arrives through the
 * RegistrationCompletion event, plus parsing of the server's reply text.
 */
using DorneLio.Core.Entity;
using System;
using System.Threading.Tasks;
using DorneLio.Core.EvtArgs;

namespace DorneLio.Core.Contracts
{
	public interface IP10RegistrationInteractor
	{
		event EventHandler<ResponseEventArgs> RegistrationCompletion;

        Task StartP10Registration(Zalleren10Credential credential);

        Zalleren10RegCredentialResponse DeserialiseResponse(string response);
	}
}
