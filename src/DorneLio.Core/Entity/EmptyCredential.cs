/*
 * A placeholder credential whose kind is always Unassigned; assigning CredType has no effect.
 */
using DorneLio.Core.Contracts;

namespace DorneLio.Core.Entity
{
    public class EmptyCredential : ICredential
    {

        public CredentialType CredType { get { return CredentialType.Unassigned; } set { } }
    }
}
