/*
 * Holds an encrypted script as its definition gives it: the data, its signature, the encrypted
 * hash and session key with their signatures, and the key id, type and versions. The constructor
 * stores each argument as passed, and only the data and the entry point are handed back out, the
 * data as the bytes to hash.
 */
namespace Telbezo.Palplus.SampleLibrary.Implementation
{
    /// <summary>
    /// A script given encrypted, with its keys and signatures as the definition holds them.
    /// Nothing here decrypts it.
    /// </summary>
    internal class EncryptedScriptSource : IScriptSource
    {
        private readonly uint keyId;
        private readonly int encryptionKeyType;
        private readonly uint encryptionKeyVersion;
        private readonly uint signatureKeyVersion;
        private readonly byte[] data;
        private readonly byte[] dataSignature;
        private readonly byte[] encryptedHash;
        private readonly byte[] encryptedHashSignature;
        private readonly byte[] encryptedSessionKey;
        private readonly byte[] sessionKeySignature;

        /// <summary>
        /// Performs no checks, so null or empty arrays are kept as they come, and each array is
        /// stored by reference rather than copied.
        /// </summary>
        public EncryptedScriptSource(uint keyId, int encryptionKeyType, uint encryptionKeyVersion, uint signatureKeyVersion,
            byte[] data, byte[] dataSignature, byte[] encryptedHash, byte[] encryptedHashSignature,
            byte[] encryptedSessionKey, byte[] sessionKeySignature, string entryPoint)
        {
            this.keyId = keyId;
            this.encryptionKeyType = encryptionKeyType;
            this.encryptionKeyVersion = encryptionKeyVersion;
            this.signatureKeyVersion = signatureKeyVersion;
            this.data = data;
            this.dataSignature = dataSignature;
            this.encryptedHash = encryptedHash;
            this.encryptedHashSignature = encryptedHashSignature;
            this.encryptedSessionKey = encryptedSessionKey;
            this.sessionKeySignature = sessionKeySignature;
            EntryPoint = entryPoint;
        }

        public string EntryPoint { get; private set; }

        /// <summary>The encrypted script data.</summary>
        public byte[] GetHashableData()
        {
            // Returns the stored array itself, not a copy, so the bytes hashed are exactly the
            // encrypted data given to the constructor.
            return data;
        }
    }
}
