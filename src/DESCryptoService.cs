/*
 * Encrypts and decrypts byte arrays with DES by writing them through a CryptoStream into a
 * MemoryStream. The same byte array serves as both key and IV, so Decrypt reverses Encrypt only
 * when given the identical key. DecryptAsync repeats the Decrypt steps inside Loom.RunAsync and
 * passes the result to the callback through Loom.QueueOnMainThread. Each call builds its own
 * provider, so calls share no state.
 */
using System.IO;
using System.Security.Cryptography;

public class DESCryptoService : ICryptoService
{
    public byte[] Encrypt(byte[] ToEncrypt, byte[] Key)
    {
        DESCryptoServiceProvider des = new DESCryptoServiceProvider();
        des.Key = Key;
        // The key is also the IV, so it must be 8 bytes, the DES block size; the provider throws
        // on other lengths.
        des.IV = Key;
        
        using (MemoryStream memoryStream = new MemoryStream())
        {
            using (CryptoStream cryptoStream =
                new CryptoStream(memoryStream, des.CreateEncryptor(), CryptoStreamMode.Write))
            {
                cryptoStream.Write(ToEncrypt, 0, ToEncrypt.Length);
                // FlushFinalBlock writes the padded last block. With the default PKCS7 padding, a
                // 5-byte input gives 8 bytes and an 8-byte input gives 16.
                cryptoStream.FlushFinalBlock();

                return memoryStream.ToArray();
            }
        }
    }

    public byte[] Decrypt(byte[] ToDecrypt, byte[] Key)
    {
        DESCryptoServiceProvider des = new DESCryptoServiceProvider();
        des.Key = Key;
        des.IV = Key;
        
        using (MemoryStream memoryStream = new MemoryStream())
        {
            using (CryptoStream cryptoStream =
                new CryptoStream(memoryStream, des.CreateDecryptor(), CryptoStreamMode.Write))
            {
                cryptoStream.Write(ToDecrypt, 0, ToDecrypt.Length);
                // On decryption the final flush checks and strips the padding, so a wrong key or
                // truncated input throws here.
                cryptoStream.FlushFinalBlock();

                return memoryStream.ToArray();
            }
        }
    }

    public void DecryptAsync(byte[] ToDecrypt, byte[] Key, System.Action<byte[]> callback)
    {
        Loom.RunAsync(() =>
        {
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            des.Key = Key;
            des.IV = Key;

            using (MemoryStream memoryStream = new MemoryStream())
            {
                using (CryptoStream cryptoStream =
                    new CryptoStream(memoryStream, des.CreateDecryptor(), CryptoStreamMode.Write))
                {
                    cryptoStream.Write(ToDecrypt, 0, ToDecrypt.Length);
                    cryptoStream.FlushFinalBlock();
                    var decrypted = memoryStream.ToArray();
                    Loom.QueueOnMainThread(() =>
                    {
                        // A null callback is skipped, so the decryption still runs but its result
                        // is dropped.
                        if (callback != null)
                        {
                            callback(decrypted);
                        }
                    });
                }
            }
        });
    }
}
