namespace was.droidtransfer.features.backup
{
    public class CryptoKey
    {
        private readonly string _key;
        private readonly byte _a;
        private readonly byte _b;
        private readonly byte _c;
        private readonly byte _d;

        public CryptoKey(string key, byte a, byte b, byte c, byte d)
        {
            if (string.IsNullOrEmpty(key))
                throw new ArgumentException("Empty Key");
            this._key = key;
            this._a = a;
            this._b = b;
            this._c = c;
            this._d = d;
        }

        /// <summary>
        /// Encrypt the given data with the given salt. (salt is based on byte position.)
        /// </summary>
        public void Encrypt(ref byte[] data, int salt)
        {
            if (data.Length == 0)
                return;

            // Starts at -1 so the first increment selects key index 0; each call restarts the key
            // rotation.
            int internalCypher = -1;

            //0b RESET value with current position/salt
            var startHash = CalcK(salt);

            for (var i = 0; i < data.Length; i++)
                data[i] = Encrypt(data[i], startHash, ref internalCypher);
        }

        /// <summary>
        /// Mirroring encription-method. Before changes, make sure nothing got broken.
        /// </summary>
        public void Decrypt(ref byte[] data, int salt)
        {
            if (data.Length == 0)
                return;

            int internalCypher = -1;

            //0b RESET value with current position/salt
            var startHash = CalcK(salt);

            // XOR with the same key and salt bytes undoes itself, so decrypting reuses the encrypt
            // step.
            for (var i = 0; i < data.Length; i++)
                data[i] = Encrypt(data[i], startHash, ref internalCypher);
        }

        /// <summary>
        /// Salt picks a byte by the first matching rule: multiple of 4 gives a, of 3 gives b, even
        /// gives c, else d; e.g. 6 gives b, 10 gives c.
        /// </summary>
        private byte CalcK(int a)
        {
            if (a % 4 != 0)
            {
                if (a % 3 != 0)
                {
                    if (a % 2 != 0)
                        return this._d;
                    return this._c;
                }
                return this._b;
            }
            return this._a;
        }

        /// <summary>
        /// Index is used to rotate over key
        /// </summary>
        private byte Encrypt(byte b, byte start, ref int cypher)
        {
            cypher++;
            if (cypher == this._key.Length)
                cypher = 0;

            // Only the low 8 bits of each key character are used.
            return (byte)(b ^ (byte)this._key[cypher] ^ start);
        }
    }

}
