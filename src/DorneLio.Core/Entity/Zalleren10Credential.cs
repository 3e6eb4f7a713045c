/*
 * Holds a Zalleren10 credential's kind, smart credential GUID and device GUID; as a struct it is
 * copied on assignment.
 */
using DorneLio.Core.Contracts;
using System;

namespace DorneLio.Core.Entity
{
    public struct Zalleren10Credential : ICredential
    {
        public CredentialType CredType { get; set; }
        public Guid SmartCredential { get; set; }
        public Guid DeviceId { get; set; }
    }
}
