/*
 * Computes the 64-bit FNV-1a hash as a .NET HashAlgorithm: starting from the FNV offset basis,
 * each byte is XORed into the state, which is then multiplied by the FNV prime. The final value is
 * emitted through BitConverter in machine byte order.
 */
using System;
using System.Security.Cryptography;

namespace Peltebex.Utilities.Security
{
    public class FNV64Managed : HashAlgorithm
    {
        ulong _hash;

        public FNV64Managed() { HashSizeValue = 64; Initialize(); }

        public override void Initialize() { _hash = 14695981039346656037; }

        protected override void HashCore(byte[] array, int ibStart, int cbSize)
        {
            for (int idx = ibStart; idx < ibStart + cbSize; ++idx)
                _hash = (_hash ^ array[idx]) * 1099511628211;
        }

        protected override byte[] HashFinal() { return BitConverter.GetBytes(_hash); }
    }
}
