/*
 * Describes one box or block in a backup file: a four-character type tag plus its settable offset
 * and size in the stream.
 */
using System;

namespace was.droidtransfer.features.backup
{
    public class Box
    {
        private readonly string _type;
        private long _position;
        private int _size;

        public string Type => _type;
        public long Position { get => _position; set => _position = value; }
        public int Size { get => _size; set => _size = value; }

        public Box(string type)
        {
            // Rejects any type whose length is not four, matching the four-character tags the
            // writer emits.
            if (type.Length != 4)
                throw new ArgumentException(nameof(type));
            _type = type;
        }

        public Box(string type, long position, int size) :
            this(type)
        {
            Position = position;
            Size = size;
        }
    }

}
