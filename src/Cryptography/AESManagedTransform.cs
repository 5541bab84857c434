/*
 * Runs ECB, CBC, CFB and OFB over a single-block AES cipher and adds or strips None, Zeros, PKCS7,
 * ANSIX923 or ISO10126 padding. TransformBlock hands whole blocks to TransformBlocks, which
 * carries the chaining value in _feedback from one call to the next. TransformFinalBlock then pads
 * or unpads through EncryptFinal or DecryptFinal. When decrypting with a strippable padding,
 * TransformBlock keeps the last block of each call in _heldBlock and puts it out on the next call,
 * so the block holding the padding always reaches DecryptFinal. The scratch buffers _block, _next
 * and _cipherOutput are shared by every call, so calls on one instance must not overlap.
 */
using System;
using System.Security.Cryptography;

namespace PassKeeper.Cryptography
{
    /// <summary>
    /// Runs the block cipher modes and paddings of AESManaged. The AES block function itself is
    /// handed on to the framework's Aes (ECB, no padding). After TransformFinalBlock the transform
    /// is back at its starting IV, so one transform serves many messages.
    /// </summary>
    public sealed class AESManagedTransform : ICryptoTransform, IDisposable
    {
        /// <summary>
        /// The AES block size in bytes, which is also the required IV length and the CFB feedback
        /// width.
        /// </summary>
        private const int BlockSize = 16;

        private readonly bool _encrypting;
        private readonly PaddingMode _padding;
        private readonly CipherMode _mode;
        private readonly ICryptoTransform _cipher;
        /// <summary>
        /// The starting chaining value, kept so that _feedback can be reset after each message. It
        /// is all zeros for ECB, which never reads it.
        /// </summary>
        private readonly byte[] _iv;
        /// <summary>
        /// The running chaining value: the previous cipher block for CBC and CFB, or the last
        /// keystream block for OFB.
        /// </summary>
        private readonly byte[] _feedback;
        private readonly byte[] _block;
        /// <summary>
        /// Holds a copy of the incoming cipher block in CBC decryption before the in-place decrypt
        /// overwrites it, and holds the keystream block in CFB.
        /// </summary>
        private readonly byte[] _next;
        /// <summary>
        /// Target of the inner transform; Cipher copies it back so that callers can work in place.
        /// </summary>
        private readonly byte[] _cipherOutput;
        // the last block held back while decrypting with a padding.
        private byte[] _heldBlock;

        public AESManagedTransform(bool encrypting, PaddingMode padding, CipherMode mode,
            byte[] key, byte[] iv)
        {
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }
            if (mode != CipherMode.ECB && mode != CipherMode.CBC
                && mode != CipherMode.CFB && mode != CipherMode.OFB)
            {
                throw new CryptographicException("Unsupported cipher mode.");
            }
            if (mode != CipherMode.ECB && (iv == null || iv.Length != BlockSize))
            {
                throw new CryptographicException("Invalid IV size.");
            }
            _encrypting = encrypting;
            _padding = padding;
            _mode = mode;
            // Cloned so that later changes to the caller's array cannot move this transform's
            // starting point.
            _iv = (mode == CipherMode.ECB) ? new byte[BlockSize] : (byte[])iv.Clone();
            _feedback = (byte[])_iv.Clone();
            _block = new byte[BlockSize];
            _next = new byte[BlockSize];
            _cipherOutput = new byte[BlockSize];

            // ECB and CBC decryption run the inverse cipher, every other case the forward one.
            using (Aes aes = Aes.Create())
            {
                aes.Mode = CipherMode.ECB;
                aes.Padding = PaddingMode.None;
                // CFB and OFB decrypt by XORing with the encryption of the feedback, so only ECB
                // and CBC need the inverse cipher. The zero IV passed below is never used by an
                // ECB transform.
                if (!encrypting && (mode == CipherMode.ECB || mode == CipherMode.CBC))
                {
                    _cipher = aes.CreateDecryptor(key, new byte[BlockSize]);
                }
                else
                {
                    _cipher = aes.CreateEncryptor(key, new byte[BlockSize]);
                }
            }
        }

        public int InputBlockSize
        {
            get
            {
                return BlockSize;
            }
        }

        public int OutputBlockSize
        {
            get
            {
                return BlockSize;
            }
        }

        public bool CanTransformMultipleBlocks
        {
            get
            {
                return true;
            }
        }

        public bool CanReuseTransform
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// True only when decrypting with PKCS7, ANSIX923 or ISO10126, the paddings that
        /// DecryptFinal strips. With None or Zeros every block goes straight through.
        /// </summary>
        private bool HoldsLastBlock
        {
            get
            {
                return !_encrypting && _padding != PaddingMode.None && _padding != PaddingMode.Zeros;
            }
        }

        /// <summary>
        /// Example of a decrypt with PKCS7: a first call with 48 bytes writes 32 and holds the
        /// third block, returning 32. A next call with 32 bytes writes the held block plus the
        /// first new block, holds the last one, and again returns 32.
        /// </summary>
        public int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount,
            byte[] outputBuffer, int outputOffset)
        {
            CheckInput(inputBuffer, inputOffset, inputCount);
            // Requiring at least one block keeps count at zero or more on the held-back path.
            if (inputCount == 0 || inputCount % BlockSize != 0)
            {
                throw new ArgumentException("Must be a whole number of blocks.", "inputCount");
            }
            if (outputBuffer == null)
            {
                throw new ArgumentNullException("outputBuffer");
            }
            if (!HoldsLastBlock)
            {
                TransformBlocks(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
                return inputCount;
            }

            int written = 0;
            if (_heldBlock != null)
            {
                // The held block is decrypted before the new input because _feedback must follow
                // the cipher blocks in their original order.
                TransformBlocks(_heldBlock, 0, BlockSize, outputBuffer, outputOffset);
                written = BlockSize;
            }
            else
            {
                _heldBlock = new byte[BlockSize];
            }
            int count = inputCount - BlockSize;
            TransformBlocks(inputBuffer, inputOffset, count, outputBuffer, outputOffset + written);
            // The held block is kept as cipher text. It is decrypted either by the next
            // TransformBlock or by DecryptFinal.
            Buffer.BlockCopy(inputBuffer, inputOffset + count, _heldBlock, 0, BlockSize);
            return written + count;
        }

        /// <summary>
        /// The finally block also runs when padding is rejected, so a failed message leaves no
        /// chaining state behind for the next one.
        /// </summary>
        public byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount)
        {
            CheckInput(inputBuffer, inputOffset, inputCount);
            try
            {
                if (_encrypting)
                {
                    return EncryptFinal(inputBuffer, inputOffset, inputCount);
                }
                return DecryptFinal(inputBuffer, inputOffset, inputCount);
            }
            finally
            {
                // back to the starting IV for the next message.
                Buffer.BlockCopy(_iv, 0, _feedback, 0, BlockSize);
                if (_heldBlock != null)
                {
                    Array.Clear(_heldBlock, 0, BlockSize);
                    _heldBlock = null;
                }
            }
        }

        private byte[] EncryptFinal(byte[] inputBuffer, int inputOffset, int inputCount)
        {
            // Example: PKCS7 with 20 bytes gives partial 4 and padLength 12, producing 32 bytes.
            // With exactly 32 bytes, padLength is 16 and the output is 48 bytes. Zeros with 32
            // bytes adds nothing.
            int partial = inputCount % BlockSize;
            if (_padding == PaddingMode.None && partial != 0)
            {
                throw new CryptographicException("Length of the data to encrypt is invalid.");
            }
            // None and Zeros add nothing to whole blocks; the other paddings always add 1 to 16.
            bool pads = _padding != PaddingMode.None && (_padding != PaddingMode.Zeros || partial != 0);
            int padLength = pads ? BlockSize - partial : 0;

            // The new array starts zeroed, so Zeros padding and the ANSIX923 filler need no
            // further writes.
            byte[] data = new byte[inputCount + padLength];
            Buffer.BlockCopy(inputBuffer, inputOffset, data, 0, inputCount);
            if (_padding == PaddingMode.PKCS7)
            {
                for (int i = inputCount; i < data.Length; ++i)
                {
                    data[i] = (byte)padLength;
                }
            }
            else if (_padding == PaddingMode.ANSIX923 || _padding == PaddingMode.ISO10126)
            {
                if (_padding == PaddingMode.ISO10126)
                {
                    // Fills the padLength - 1 bytes that start at inputCount, stopping just before
                    // the length byte.
                    RNG.GetBytes(data, inputCount, padLength - 1);
                }
                data[data.Length - 1] = (byte)padLength;
            }

            // Encrypts in place, because TransformBlocks copies each block out before writing it
            // back.
            TransformBlocks(data, 0, data.Length, data, 0);
            return data;
        }

        /// <summary>
        /// The block held by TransformBlock goes in front of the final input. For example, an empty
        /// final call after one held block decrypts 16 bytes.
        /// </summary>
        private byte[] DecryptFinal(byte[] inputBuffer, int inputOffset, int inputCount)
        {
            if (inputCount % BlockSize != 0)
            {
                throw new CryptographicException("Length of the data to decrypt is invalid.");
            }

            int held = (_heldBlock != null) ? BlockSize : 0;
            byte[] data = new byte[held + inputCount];
            if (held != 0)
            {
                Buffer.BlockCopy(_heldBlock, 0, data, 0, held);
            }
            Buffer.BlockCopy(inputBuffer, inputOffset, data, held, inputCount);
            TransformBlocks(data, 0, data.Length, data, 0);

            int padLength = 0;
            // An empty message with nothing held skips the check and decrypts to an empty array.
            if (HoldsLastBlock && data.Length > 0)
            {
                padLength = data[data.Length - 1];
                // Only 1 to 16 can be valid. Since data holds at least one block at this point,
                // data.Length - padLength is never negative.
                bool valid = padLength > 0 && padLength <= BlockSize;
                // Checks the bytes before the length byte: PKCS7 requires each to equal padLength,
                // and ANSIX923 requires zeros. ISO10126 filler is arbitrary, so only its length
                // byte is checked.
                for (int i = data.Length - padLength; valid && i < data.Length - 1; ++i)
                {
                    if (_padding == PaddingMode.PKCS7)
                    {
                        valid = data[i] == padLength;
                    }
                    else if (_padding == PaddingMode.ANSIX923)
                    {
                        valid = data[i] == 0;
                    }
                }
                if (!valid)
                {
                    // Wipes the decrypted plain text before the exception leaves.
                    Array.Clear(data, 0, data.Length);
                    throw new CryptographicException("Padding is invalid and cannot be removed.");
                }
            }

            byte[] result = new byte[data.Length - padLength];
            Buffer.BlockCopy(data, 0, result, 0, result.Length);
            Array.Clear(data, 0, data.Length);
            return result;
        }

        // runs whole blocks through the mode; the output may be the input.
        private void TransformBlocks(byte[] input, int inputOffset, int count,
            byte[] output, int outputOffset)
        {
            // count must be a multiple of 16. Input and output may be the same array because each
            // block is copied into _block before its result is written.
            for (int done = 0; done < count; done += BlockSize)
            {
                Buffer.BlockCopy(input, inputOffset + done, _block, 0, BlockSize);
                switch (_mode)
                {
                    case CipherMode.ECB:
                        Cipher(_block);
                        break;

                    case CipherMode.CBC:
                        // Encryption computes C = E(P xor prev) and keeps C as the next prev.
                        // Decryption computes P = D(C) xor prev, with C saved in _next first
                        // because the decrypt overwrites it.
                        if (_encrypting)
                        {
                            Xor(_block, _feedback);
                            Cipher(_block);
                            Buffer.BlockCopy(_block, 0, _feedback, 0, BlockSize);
                        }
                        else
                        {
                            Buffer.BlockCopy(_block, 0, _next, 0, BlockSize);
                            Cipher(_block);
                            Xor(_block, _feedback);
                            Buffer.BlockCopy(_next, 0, _feedback, 0, BlockSize);
                        }
                        break;

                    case CipherMode.CFB:
                        // the feedback is the whole previous ciphertext block (128 bits).
                        Buffer.BlockCopy(_feedback, 0, _next, 0, BlockSize);
                        // The keystream is E(previous cipher block). Decryption saves the incoming
                        // cipher block before the XOR destroys it, while encryption saves the XOR
                        // result, which is the new cipher block.
                        Cipher(_next);
                        if (!_encrypting)
                        {
                            Buffer.BlockCopy(_block, 0, _feedback, 0, BlockSize);
                        }
                        Xor(_block, _next);
                        if (_encrypting)
                        {
                            Buffer.BlockCopy(_block, 0, _feedback, 0, BlockSize);
                        }
                        break;

                    case CipherMode.OFB:
                        // The keystream feeds only on itself, so encryption and decryption run the
                        // same steps.
                        Cipher(_feedback);
                        Xor(_block, _feedback);
                        break;
                }
                Buffer.BlockCopy(_block, 0, output, outputOffset + done, BlockSize);
            }
        }

        private void Cipher(byte[] block)
        {
            _cipher.TransformBlock(block, 0, BlockSize, _cipherOutput, 0);
            Buffer.BlockCopy(_cipherOutput, 0, block, 0, BlockSize);
        }

        private static void Xor(byte[] block, byte[] other)
        {
            for (int i = 0; i < BlockSize; ++i)
            {
                block[i] ^= other[i];
            }
        }

        private static void CheckInput(byte[] inputBuffer, int inputOffset, int inputCount)
        {
            if (inputBuffer == null)
            {
                throw new ArgumentNullException("inputBuffer");
            }
            // Written as a subtraction so that a large offset plus count cannot wrap past
            // int.MaxValue.
            if (inputOffset < 0 || inputCount < 0 || inputBuffer.Length - inputCount < inputOffset)
            {
                throw new ArgumentOutOfRangeException("inputCount", "Out of the buffer's bounds.");
            }
        }

        // clears the key material along with the chaining state.
        public void Dispose()
        {
            _cipher.Dispose();
            Array.Clear(_iv, 0, BlockSize);
            Array.Clear(_feedback, 0, BlockSize);
            Array.Clear(_block, 0, BlockSize);
            Array.Clear(_next, 0, BlockSize);
            Array.Clear(_cipherOutput, 0, BlockSize);
        }
    }
}
