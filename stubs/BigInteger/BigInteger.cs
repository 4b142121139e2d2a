// Stand-in for the outside BigInteger class that RSAManaged calls (global namespace): an unsigned
// number read from and written to big-endian bytes, over System.Numerics.BigInteger.
using System;

public class BigInteger
{
    private readonly System.Numerics.BigInteger value;

    private BigInteger(System.Numerics.BigInteger value) { this.value = value; }

    /// <summary>
    /// Reads the bytes as a big-endian unsigned number.
    /// </summary>
    public BigInteger(byte[] bytes)
    {
        byte[] little = new byte[bytes.Length + 1];
        for (int i = 0; i < bytes.Length; i++)
            little[i] = bytes[bytes.Length - 1 - i];
        value = new System.Numerics.BigInteger(little);
    }

    public BigInteger modPow(BigInteger exp, BigInteger n)
    {
        return new BigInteger(System.Numerics.BigInteger.ModPow(value, exp.value, n.value));
    }

    /// <summary>
    /// The big-endian bytes, without a sign byte or leading zeros.
    /// </summary>
    public byte[] getBytes()
    {
        byte[] little = value.ToByteArray();
        int length = little.Length;
        while (length > 0 && little[length - 1] == 0) length--;
        byte[] big = new byte[length];
        for (int i = 0; i < length; i++)
            big[i] = little[length - 1 - i];
        return big;
    }
}
