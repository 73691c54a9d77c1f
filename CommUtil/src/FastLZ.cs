/*
 * LZ77-style byte compressor using 3-byte hashing. The output is a sequence of blocks. A literal
 * run is a header byte holding count−1 (at most 32 bytes), followed by the bytes. A back-reference
 * holds a length in the top 3 bits of its first byte and a 13-bit distance split over that byte's
 * low 5 bits and the next byte, plus an extra length byte for long matches. Each literal header is
 * reserved in the output before its bytes are known and patched once the run ends.
 */
using System;

namespace CommUtil
{
  public class FastLZ
  {
    /// <summary>
    /// A 13-bit hash gives an 8192-entry table. MAX_DISTANCE equals 2^13 because the distance must
    /// fit in 5 + 8 bits.
    /// </summary>
    private const int HASH_LOG = 13;
    private const int MAX_COPY = 32;
    private const int MAX_LEN = 264;    // 256 + 8 
    private const int MAX_DISTANCE = 8192;
    private const int HASH_SIZE = (1 << HASH_LOG);
    private const int HASH_MASK = (HASH_SIZE - 1);

    
    /// <summary>
    /// Little-endian 16-bit read of input[ix] and input[ix+1].
    /// </summary>
    private static int ReadU16(byte[] input, int ix)
    {
      return ((input[ix+1] << 8) + input[ix]); 
    }

    /// <summary>
    /// Hashes the three bytes at ix..ix+2 into 0..HASH_MASK.
    /// </summary>
    private static int HASH_FUNCTION(byte[] input, int ix)
    {
      int hval = 0;
      hval = ReadU16(input, ix);
      hval ^= ReadU16(input,  ix+1) ^ (hval>>3);
      hval &= HASH_MASK;

      return hval;
    }

    /// <summary>
    /// The output buffer is sized for worst-case growth of about 5% plus one byte, with a floor of
    /// 66. It is trimmed to the used length at the end.
    /// </summary>
    public static byte[] Compress(byte [] input)
    {
      int length = input.Length;
      int ip_bound = length - 2;
      int ip_limit = length - 12;
      byte[] output = new byte[Math.Max(66, length + length / 20 + 1)];
      int[] htab = new int[HASH_SIZE];

      int p, distance, anchor;
      int hslot;
      int o, off_r, len;
      int i, copyCount;

      // Inputs under 4 bytes become one literal block; for example, 3 bytes give { 2, b0, b1, b2
      // }. An empty input returns an empty array.
      if (length < 4)
      {
        // one literal run: its header, then the bytes
        output[0] = (byte)(length - 1);
        System.Array.Copy(input, 0, output, 1, length);
        byte[] literal = new byte[length == 0 ? 0 : length + 1];
        System.Array.Copy(output, literal, literal.Length);
        return literal;
      }


      for (i = 0; i < HASH_SIZE; i++)
      {
        htab[i] = 0;
      }

      // The first two bytes are always literals. output[0] is the reserved header, holding 31
      // until it is patched, and copyCount counts literals written since that header.
      copyCount = 2;
      output[0] = 31;
      output[1] = input[0];

      output[2] = input[1];

      p = 2;

      o = 3;

      // Scanning stops 12 bytes before the end so the hash reads and match compares stay inside
      // the array. The remaining bytes are emitted as literals below.
      while (p < ip_limit)
      {
        len = 3;

        anchor = p;
        // Each table slot remembers the last position with that hash, and is overwritten with the
        // current position whether or not the older spot matches. Slots start at 0, so an unseen
        // hash points at offset 0.
        hslot = HASH_FUNCTION(input, p);
        off_r = htab[hslot];
        distance = anchor - off_r;
        htab[hslot] = anchor;


        if (distance != 0 && distance < MAX_DISTANCE)
        {
          if (input[off_r++] == input[p++])
          {
            if (input[off_r++] == input[p++])
            {
              if (input[off_r++] == input[p++])
              {
                p = anchor + len;
                // The stored distance is one less than the real one. A stored 0 therefore means
                // the previous byte repeats, and that case is scanned as a run of that byte.
                distance--;

                if (distance == 0)
                {
                  byte mask = input[p - 1];

                  for (; p < ip_bound; p++)
                  {
                    if (input[off_r++] != mask)
                    {
                      break;
                    }
                  }
                }
                else
                {
                  if (input[off_r++] == input[p++])
                  {
                    if (input[off_r++] == input[p++])
                    {
                      if (input[off_r++] == input[p++])
                      {
                        if (input[off_r++] == input[p++])
                        {
                          if (input[off_r++] == input[p++])
                          {
                            if (input[off_r++] == input[p++])
                            {
                              if (input[off_r++] == input[p++])
                              {
                                if (input[off_r++] == input[p++])
                                {
                                  while (p < ip_bound)
                                  {
                                    if (input[off_r++] != input[p++])
                                    {
                                      break;
                                    }
                                  }
                                }
                              }
                            }
                          }
                        }
                      }
                    }
                  }
                }

                //
                // output copy here
                //
                if (copyCount > 0)
                {
                  // If literals are pending, the reserved header at o − copyCount − 1 gets count −
                  // 1; for example, 5 pending literals put 4 into the byte just before them.
                  output[o - copyCount - 1] = (byte)(copyCount - 1);
                }
                else
                {
                  o--;  // 如果沒有普通copy那為么要 o-1 呢? 就是因為有 cp+reference copy這要做
                }
                // reset copy_count
                copyCount = 0;

                // Steps back past the overshoot of the compare loops; len then becomes the value
                // encoded for this match.
                p -= 3;

                len = p - anchor;
                // Overlong matches are split into chunks of the 3-byte form until the rest fits.
                while (len > MAX_LEN - 2)
                {
                  output[o++] = (byte)((7 << 5) + (distance >> 8));
                  output[o++] = (byte)(MAX_LEN - 2 - 7 - 2);
                  output[o++] = (byte)(distance & 255);

                  len -= (MAX_LEN - 2);
                } //while (len > MAX_LEN-2)


                // Example: len 3 with stored distance 299 gives the bytes (3<<5)+(299>>8) = 97 and
                // 299&255 = 43. len 10 uses the long form: 224+1 = 225, then 10−7 = 3, then 43.
                if (len < 7)
                {
                  output[o++] = (byte)((len << 5) + (distance >> 8));
                  output[o++] = (byte)(distance & 255);
                }
                else
                {
                  output[o++] = (byte)((7 << 5) + (distance >> 8));
                  output[o++] = (byte)(len - 7);
                  output[o++] = (byte)(distance & 255);
                }
                // end output copy

                hslot = HASH_FUNCTION(input, p);
                // The two positions at the end of the match are hashed so later data can refer
                // back into it.
                htab[hslot] = p;
                p++;

                hslot = HASH_FUNCTION(input, p);
                htab[hslot] = p;
                p++;

                output[o++] = 31;   // start another block
                continue;
              }//if (input[off_r++] == input[p++])
            }//if (input[off_r++] == input[p++])
          }//if (input[off_r++] == input[p++])
        }//if (distance != 0 && distance < MAX_DISTANCE)

        // on miss, output the literal byte and move to the next position
        output[o++] = input[anchor];
        p = anchor + 1;
        copyCount++;

        // A full run of 32 literals closes its header and reserves a new one.
        if (copyCount == MAX_COPY)
        {
          copyCount = 0;
          output[o++] = 31;   // start another block
        }
      }

      // From here, every remaining byte up to the last is copied as a literal, still in runs of at
      // most 32.
      ip_bound++;

      while (p <= ip_bound)
      {
        output[o++] = input[p++];
        copyCount++;

        if (copyCount == MAX_COPY)
        {
          copyCount = 0;
          output[o++] = 31;
        }
      }

      // Same closing step as after a match: fill the last header, or drop it when no literal
      // followed.
      if (copyCount > 0)
      {
        output[o - copyCount - 1] = (byte)(copyCount - 1);
      }
      else
      {
        o--;
      }

      
      byte [] result = new byte[o];
      System.Array.Copy(output, 0, result, 0, o);

      return result;
    }//public byte[] Compress()

  }
}
