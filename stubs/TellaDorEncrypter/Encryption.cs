// Stand-in for the product's encryption library (TellaDor.Encrypter): it refuses every call; nothing is ever decoded.
using System;

namespace TellaDor.Encrypter
{
    public static class Encryption
    {
        public static string ReadEncryptedFile_ToString(string path) =>
            throw new NotSupportedException("Encrypted files are not read by this build: " + path);
    }
}
