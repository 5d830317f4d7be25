/*
 * Tests CRSA's two public-key operations. Verify is checked against SHA-1 PKCS#1 signatures made
 * with a fresh key. PublicKeyDecrypt is checked on a fixed ciphertext made with the private half
 * of the embedded key. Each operation also has a negative case: altered text fails verification,
 * and data from an unrelated key decrypts to an empty string rather than throwing.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using ClassLibrary;
using Xunit;

public class CRSATests
{
    //用 openssl 生成的 1024 位公钥; 私钥不在仓库里
    const string public_key = "MIGfMA0GCSqGSIb3DQEBAQUAA4GNADCBiQKBgQDNMLJnTHfQA1FxCPSbAME6WOPkYFUvPMOF6r13jBxWwov8xt4BbbtdVcYQwgFkV+ZZIBp95L6Zn+KjYs7SAU6gtGJWq7r1Ogzw8K0uZf0BNlU0QKZti60e4L7Gzllcg5d4Ao8DcqHRBILpNyyXABJ+zgvjrlC4F5CXYGzoCiYaNwIDAQAB";

    //用对应私钥分两块加密 (PKCS#1 v1.5) 的支付通知
    const string content = "e9DkpukufrUrKpHQCUkS5W0vgKm9v1ocxa7mg+5jbV5XCYuPD0I93SVr6EtvAihpVQBFnOYDz6IwFv4MOiQ2Ub6HozwUIsuizJM2OQDskR8zlMXeMW9Wns0xsfeCmwnOmaJVjTi9D8+YSVpRszVYO1OTUYqOMgW2Nr/VhokeL2tGGZn7KIfh6Rn9hR+KKGrou47vcw4OxY/5jp0QNvNI4A7j9T97emXcIBmNQkRNqXIDK10EYZAOVSm064Za7HEzo2rIvGO2mJtE3QIpoVgBko6RrvFUqAWxpXDoXwkVMz21TlO2OtS+Jr19digCq2Gkn9+aCFveuct1E4y6cFB7kQ==";

    const string notice = "{\"order_id\":\"2026121300001\",\"billno\":\"PP20261213000001\",\"account\":\"qk_player@example.com\",\"amount\":\"6.00\",\"status\":\"0\",\"app_id\":\"1001\",\"roleid\":\"QK0001\",\"zone\":\"1\"}";

    [Fact]
    public void VerifiesSignature()
    {
        using (var rsa = RSA.Create(1024))
        {
            byte[] signed = rsa.SignData(Encoding.UTF8.GetBytes(notice), HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1);
            // CRSA takes the key as Base64 SubjectPublicKeyInfo, the same form as public_key.
            var crsa = new CRSA(Convert.ToBase64String(rsa.ExportSubjectPublicKeyInfo()));
            Assert.True(crsa.Verify(notice, Convert.ToBase64String(signed)));
            // One trailing space changes the hashed bytes, so the same signature no longer
            // matches.
            Assert.False(crsa.Verify(notice + " ", Convert.ToBase64String(signed)));
        }
    }

    [Fact]
    public void DecryptsWithPublicKey()
    {
        var crsa = new CRSA(public_key);
        // The whole notice comes back only if both blocks are decrypted and joined in order.
        Assert.Equal(notice, crsa.PublicKeyDecrypt(content));

        using (var other = RSA.Create(1024))
        {
            byte[] foreign = other.SignData(Encoding.UTF8.GetBytes(notice), HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1);
            // A block signed by another key does not unpad under this key, and PublicKeyDecrypt
            // reports that as "" rather than an exception.
            Assert.Equal("", crsa.PublicKeyDecrypt(Convert.ToBase64String(foreign)));
        }
    }
}
