/* 支付 SDK 的 PPPayRSA.dll 的替身: 用公钥解开私钥加密的内容, 交给 OpenSSL 的 libcrypto 去做 */
#include <ctype.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <openssl/evp.h>
#include <openssl/rsa.h>
#include <openssl/x509.h>

/* 与 CRSA.ReturnValue 的布局一致 */
typedef struct
{
    unsigned char m_Value[1024];
    uint32_t m_Length;
} ReturnValue;

/* base64 解码到新分配的 *out, 返回字节数, 出错时返回 -1 */
static int decodeBase64(const char *text, unsigned char **out)
{
    int length = (int)strlen(text);
    int padding = 0;
    int size;

    *out = malloc(length / 4 * 3 + 3);
    size = EVP_DecodeBlock(*out, (const unsigned char *)text, length);
    while (length > 0 && isspace((unsigned char)text[length - 1]))
    {
        length--;
    }
    while (length > 0 && text[length - 1] == '=')
    {
        padding++;
        length--;
    }
    return size < 0 ? -1 : size - padding;
}

/* key: base64 的 DER 公钥; content: base64 的一个或多个 RSA 块, 私钥加密, PKCS#1 v1.5 填充 */
void PublicKeyDecrypt(const char *key, const char *content, ReturnValue *returnValue)
{
    unsigned char *der = NULL;
    unsigned char *data = NULL;
    unsigned char *block = NULL;
    const unsigned char *der_pos;
    int der_size = decodeBase64(key, &der);
    int data_size = decodeBase64(content, &data);
    EVP_PKEY *pkey = NULL;
    EVP_PKEY_CTX *ctx = NULL;
    uint32_t length = 0;
    int block_size;
    int offset;

    der_pos = der;
    if (der_size > 0 && data_size > 0
        && (pkey = d2i_PUBKEY(NULL, &der_pos, der_size)) != NULL
        && (ctx = EVP_PKEY_CTX_new(pkey, NULL)) != NULL
        && EVP_PKEY_verify_recover_init(ctx) > 0
        && EVP_PKEY_CTX_set_rsa_padding(ctx, RSA_PKCS1_PADDING) > 0)
    {
        block_size = EVP_PKEY_get_size(pkey);
        block = malloc(block_size);
        /* 逐块解密, 明文依次拼接 */
        for (offset = 0; offset < data_size; offset += block_size)
        {
            size_t plain_size = block_size;
            if (data_size - offset < block_size
                || EVP_PKEY_verify_recover(ctx, block, &plain_size, data + offset, block_size) <= 0
                || length + plain_size > sizeof(returnValue->m_Value))
            {
                length = 0;
                break;
            }
            memcpy(returnValue->m_Value + length, block, plain_size);
            length += (uint32_t)plain_size;
        }
    }
    returnValue->m_Length = length;

    free(block);
    EVP_PKEY_CTX_free(ctx);
    EVP_PKEY_free(pkey);
    free(der);
    free(data);
}
