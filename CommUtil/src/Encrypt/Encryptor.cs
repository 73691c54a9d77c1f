namespace CommUtil.Encrypt
{
    /// <summary>
    /// Encrypts one line of a ConfigUtil file; the caller of SaveToFile hands in its own.
    /// </summary>
    public abstract class Encryptor
    {
        public abstract string EncryptString(string plainText);
    }
}
