/*
 * The symmetric cipher for the messages to and from the game server: AES with a key made from the
 * key string by SHA-256, a random IV in front of each message, and the whole as Base64 text.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

public class Crypto {
  byte[] key;

  public Crypto(string keyString) {
    using (SHA256 sha = SHA256.Create()) {
      key = sha.ComputeHash(Encoding.UTF8.GetBytes(keyString));
    }
  }

  public string encrypt(string text) {
    using (Aes aes = Aes.Create()) {
      aes.Key = key;
      aes.GenerateIV();
      using (MemoryStream ms = new MemoryStream()) {
        ms.Write(aes.IV, 0, aes.IV.Length);
        using (CryptoStream cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write)) {
          byte[] plain = Encoding.UTF8.GetBytes(text);
          cs.Write(plain, 0, plain.Length);
        }
        return Convert.ToBase64String(ms.ToArray());
      }
    }
  }

  public string decrypt(string text) {
    byte[] data = Convert.FromBase64String(text);
    using (Aes aes = Aes.Create()) {
      aes.Key = key;
      byte[] iv = new byte[16];
      Array.Copy(data, iv, 16);
      aes.IV = iv;
      using (ICryptoTransform dec = aes.CreateDecryptor()) {
        byte[] plain = dec.TransformFinalBlock(data, 16, data.Length - 16);
        return Encoding.UTF8.GetString(plain);
      }
    }
  }
}
