/*
 * Encrypts and decrypts byte arrays with a key; DecryptAsync hands its result to a callback
 * instead of returning it.
 */
using System;

public interface ICryptoService
{
    byte[] Encrypt(byte[] ToEncrypt, byte[] Key);
    byte[] Decrypt(byte[] ToDecrypt, byte[] Key);
    void DecryptAsync(byte[] ToDecrypt, byte[] Key, Action<byte[]> callback);
}
