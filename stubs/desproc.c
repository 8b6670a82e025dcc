/*
 * desproc.c: 代替 desproc.dll（外部的 DES 本地库，无处可得）的小型替身。
 * 只有 Func 调用的两个函数；DES 本身交给 libcrypto。
 * gcc -shared -fPIC -o stubs/libdesproc.so stubs/desproc.c -lcrypto
 */
#define OPENSSL_SUPPRESS_DEPRECATED
#include <openssl/des.h>

/* src 的 8 字节用 inputMKey 的前 8 字节做 DES(ECB)，写入 dest；fEncrypt 1 加密，0 解密 */
void Single_des(unsigned char *src, unsigned char *inputMKey, unsigned char *dest, int fEncrypt)
{
	DES_key_schedule ks;

	DES_set_key_unchecked((const_DES_cblock *)inputMKey, &ks);
	DES_ecb_encrypt((const_DES_cblock *)src, (DES_cblock *)dest, &ks, fEncrypt ? DES_ENCRYPT : DES_DECRYPT);
}

/* 8 字节用主密钥加密：nKeyLen 1 为单 DES，2 为双密钥三重 DES (K1, K2, K1) */
static void EncBlock(unsigned char *src, unsigned char *inputMKey, int nKeyLen, unsigned char *dest)
{
	DES_key_schedule ks1, ks2;

	DES_set_key_unchecked((const_DES_cblock *)inputMKey, &ks1);
	if (nKeyLen == 1)
	{
		DES_ecb_encrypt((const_DES_cblock *)src, (DES_cblock *)dest, &ks1, DES_ENCRYPT);
		return;
	}
	DES_set_key_unchecked((const_DES_cblock *)(inputMKey + 8), &ks2);
	DES_ecb3_encrypt((const_DES_cblock *)src, (DES_cblock *)dest, &ks1, &ks2, &ks1, DES_ENCRYPT);
}

/* 主密钥分散：DestKey 前 8 字节为 inputData_A 的密文，后 8 字节为其取反的密文 */
void GetCalcDistKey(unsigned char *inputData_A, unsigned char *inputMKey, int nKeyLen, unsigned char *DestKey)
{
	unsigned char bNot[8];
	int i;

	for (i = 0; i < 8; i++)
		bNot[i] = (unsigned char)~inputData_A[i];
	EncBlock(inputData_A, inputMKey, nKeyLen, DestKey);
	EncBlock(bNot, inputMKey, nKeyLen, DestKey + 8);
}
