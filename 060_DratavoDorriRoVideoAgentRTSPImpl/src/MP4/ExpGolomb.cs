/*
 * Reads an H.264 bitstream one bit at a time, most significant bit first, over a byte window that
 * starts at a given offset. Every read shares one bit cursor. Fixed-width reads go through
 * GetBits. The Exp-Golomb readers first count leading zero bits and then read that many bits plus
 * one. A read that would run past the end of the window returns zero instead of throwing, so a
 * truncated header yields zeros rather than an exception.
 */
namespace Dratavo.DorriRo.VideoAgent.RTSP.Implementation.MP4;

public class ExpGolomb
{
    private readonly int _offset;
    private readonly byte[] _buffer;

    /// <summary>
    /// _index is the bit cursor counted from _offset, and _length is the window size in bits, so a
    /// 10-byte window gives 80.
    /// </summary>
    private int _index;
    private int _length;

    public ExpGolomb(byte[] h264, int offset, int length)
    {
        this._buffer = h264;
        this._offset = offset;
        this._index = 0;
        this._length = length << 3;
    }

    /// <summary>
    /// Skips LOTS of bits.
    /// </summary>
    public void SkipBits(int size)
    {
        // When fewer than size bits remain, nothing is skipped and the cursor stays where it was.
        if (this._length - this._index >= size)
        {
            this._index += size;
        }
    }

    /// <summary>
    /// Reads bits from stream.
    /// </summary>
    public int ReadBits(int size, bool moveIndex = true)
    {
        return this.GetBits(size, this._index, moveIndex);
    }

    /// <summary>
    /// Reads bits from stream
    /// </summary>
    public int GetBits(int size, int offsetBits, bool moveIndex = true)
    {
        if (this._length - this._index < size)
        {
            return 0;
        }

        // Example with offsetBits 5 and size 6: the mask keeps the low 3 bits of the byte, and
        // bits is 3, which is less than 6. Those 3 bits are shifted left by 3 and joined with a
        // recursive read of the next 3 bits starting at bit 8.
        int offset = offsetBits & 7;
        int currentByte = this._buffer[this._offset + (offsetBits >> 3)] & (0xff >> offset);
        int bits = 8 - offset;
        if (bits >= size)
        {
            if (moveIndex)
            {
                this._index += size;
            }

            return currentByte >> (bits - size);
        }

        if (moveIndex)
        {
            this._index += bits;
        }

        int next = size - bits;
        return (currentByte << next) | this.GetBits(next, offsetBits + bits, moveIndex);
    }

    public int SkipLeadingZeros()
    {
        int i;
        // Counts zero bits from the cursor and moves the cursor onto the first 1 bit, which stays
        // unread. If no 1 bit remains, the cursor does not move and the count of remaining bits is
        // returned.
        for (i = 0; i < this._length - this._index; ++i)
        {
            if (this.GetBits(1, this._index + i, false) != 0)
            {
                this._index += i;
                break;
            }
        }

        return i;
    }

    /// <summary>
    /// Skip exponential golomb.
    /// </summary>
    public void SkipUeg()
    {
        this.SkipBits((1 + this.SkipLeadingZeros()));
    }

    /// <summary>
    /// Skip signed exponential golomb.
    /// </summary>
    public void SkipEg()
    {
        this.SkipBits((1 + this.SkipLeadingZeros()));
    }

    /// <summary>
    /// Reads exponential golomb from stream.
    /// </summary>
    public int ReadUeg()
    {
        // Example: for the bits 00111 there are 2 leading zeros, so ReadBits(3) reads 111 = 7, and
        // subtracting 1 gives 6.
        int leadingZeros = this.SkipLeadingZeros();
        return this.ReadBits(leadingZeros + 1) - 1;
    }

    /// <summary>
    /// Reads signed exponential golomb.
    /// </summary>
    public int ReadEg()
    {
        int value = this.ReadUeg();
        // Maps the unsigned codes 1, 2, 3, 4 to 1, -1, 2, -2, and maps 0 to 0.
        if ((value & 0x01) != 0)
        {
            return (value + 1) >> 1;
        }

        return -(value >> 1);
    }

    /// <summary>
    /// Reads bool stream.
    /// </summary>
    public bool ReadBoolean()
    {
        return this.ReadBits(1) == 1;
    }

    /// <summary>
    /// Reads byte from stream.
    /// </summary>
    public int ReadByte(int bytes = 1)
    {
        return this.ReadBits(bytes << 3);
    }

    /// <summary>
    /// Reads short from stream.
    /// </summary>
    public int ReadShort()
    {
        return this.ReadBits(16);
    }

    /// <summary>
    /// Reads integer from stream.
    /// </summary>
    public int ReadInt()
    {
        return this.ReadBits(32);
    }

    public void SkipScalingList(int count)
    {
        // Consumes the delta values of one scaling list without keeping them. Once nextScale
        // becomes 0, no more deltas are read for the remaining entries.
        for (int i = 0, lastScale = 8, nextScale = 8; i < count; i++)
        {
            if (nextScale != 0)
            {
                int deltaScale = this.ReadEg();
                nextScale = (lastScale + deltaScale + 256) & 0xff;
            }

            lastScale = (nextScale == 0) ? lastScale : nextScale;
        }
    }
}
