namespace CommUtil.Encrypt
{
    /// <summary>
    /// Decrypts one line of a ConfigUtil file; the caller of LoadFromFile hands in its own.
    /// </summary>
    public abstract class Decryptor
    {
        public abstract string DecryptString(string cipherText);
    }
}
