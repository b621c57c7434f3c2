/*
 * Wraps a raw checksum byte array so that two checksums compare by their byte contents and print
 * as uppercase hexadecimal.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Aras.Server.Vault.HttpMethodController
{
    internal sealed class Checksum : IEquatable<Checksum>
    {
        private readonly byte[] _checksum;

        public Checksum(byte[] checksum)
        {
            _checksum = checksum;
        }

        public bool Equals(Checksum other)
        {
            // A null argument gives false; otherwise both arrays must hold the same bytes in the
            // same order.
            return other != null && _checksum.SequenceEqual(other._checksum);
        }

        public override string ToString()
        {
            // Each byte becomes two uppercase hex digits with no separator, so {0x0A, 0xFF} gives
            // "0AFF".
            string checksumStr = _checksum
                .Aggregate(
                    new StringBuilder(64),
                    (sb, b) => sb.Append(b.ToString("X2", CultureInfo.InvariantCulture)))
                .ToString();
            return checksumStr;
        }
    }
}
