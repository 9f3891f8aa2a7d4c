using System;
using System.IO;

namespace MixFirmware
{
   /// <summary>
   /// Checks that text parses as Motorola S-records with matching checksums. The record data itself
   /// is discarded.
   /// </summary>
   class SRecordFile
   {
      public StreamReader SRecStream { get; set; }

      /// <summary>
      /// An open or parse failure returns false. A failed close is ignored, including the case
      /// where the file never opened.
      /// </summary>
      public static bool IsValid( string fileName )
      {
         bool retVal = false;
         SRecordFile srec = new SRecordFile();

         try
         {
            srec.SRecStream = File.OpenText( fileName );
            retVal = srec.Read();
         }
         catch( Exception )
         {
         }

         try
         {
            srec.SRecStream.Close();
         }
         catch( Exception )
         {
         }

         return retVal;
      }

      /// <summary>
      /// Leaves the stream open and rewinds it to 0 for the caller, so the stream must be seekable.
      /// </summary>
      public static bool IsValid( Stream stream )
      {
         bool retVal = false;
         try
         {
            SRecordFile srec = new SRecordFile();
            srec.SRecStream = new StreamReader( stream );
            retVal = srec.Read();
         }
         catch( Exception )
         {
         }

         stream.Position = 0;
         return retVal;
      }

      byte sum = 0;

      /// <summary>
      /// A non-hex character makes Convert.ToByte throw, which IsValid reports as false.
      /// </summary>
      char Hex2dec( char ch )
      {
         // return character with the value of the hex digit
         return Convert.ToChar( Convert.ToByte( Convert.ToString( ch ), 16 ) );
      }

      // returns next character
      char Getch()
      {
         int readch = SRecStream.Read();
         if( -1 == readch )
            throw new IOException();
         return (char)readch;
      }

      // returns 2 character ascii code as a byte
      char Get2hex()
      {
         int acc = 0;

         // read most significant hex digit
         char ch = Getch();
         ch = Hex2dec( ch );
         acc |= ch;

         // read least significant hex digit
         ch = Getch();
         ch = Hex2dec( ch );
         acc <<= 4;
         acc |= ch;

         // Example: "4F" gives 4 << 4 | 15 = 0x4F. Every byte, including count and address, is
         // added to sum, which wraps modulo 256.
         char c = Convert.ToChar( acc );
         sum += (byte)c;

         return c;
      }

      // returns ascii integer decode of n*2 characters
      int Getnhex( int n )
      {
         // Bytes are big-endian: Get6hex on "012345" returns 0x012345.
         int acc = 0;
         for( int ii = 0; ii < n; ii++ )
         {
            char c = Get2hex();
            acc <<= 8;
            acc |= c;
         }
         return acc;
      }

      int Get4hex()
      {
         // return 4 ascii characters as an integer
         return Getnhex( 2 );
      }

      int Get6hex()
      {
         // return 6 ascii characters as an integer
         return Getnhex( 3 );
      }

      int Get8hex()
      {
         // return 8 ascii characters as an integer
         return Getnhex( 4 );
      }

      /// <summary>
      /// Characters before an 'S' are skipped, and so are unknown record types. Returns true at the
      /// first S7, S8 or S9 and false at the first bad checksum. End of input throws, which IsValid
      /// turns into false.
      /// </summary>
      bool Read()
      {
         int addr;
         int count;

         while( true )
         {
            // look for start of record
            char ch = Getch();
            if( 'S' != ch )
               continue;

            // reset checksum
            sum = 0;

            // record type
            ch = Getch();
            switch( ch )
            {
               case '1':
                  count = Get2hex();
                  addr = Get4hex();
                  // The count byte covers address, data and checksum, so this leaves data plus
                  // checksum. Example: S1 with count 0x13 has 2 address bytes, 16 data bytes and 1
                  // checksum byte.
                  count -= 2;
                  break;

               case '2':
                  count = Get2hex();
                  addr = Get6hex();
                  count -= 3;
                  break;

               case '3':
                  count = Get2hex();
                  addr = Get8hex();
                  count -= 4;
                  break;

               case '7':
                  return true;

               case '8':
                  return true;

               case '9':
                  return true;

               default:
                  continue;
            }

            // skip data
            for( int ii = 1; ii < count; ii++ )
            {
               // Starting at 1 reads count - 1 bytes, leaving the checksum byte for the separate
               // read below.
               ch = Get2hex();
               addr++;
            }

            // skip checksum
            Get2hex();

            // checksum plus one must wrap to zero
            ++sum;
            // The checksum is the ones' complement of the record's byte sum, so the total is 0xFF.
            // Example: bytes summing to 0x1C3 carry checksum 0x3C, giving 0xC3 + 0x3C = 0xFF.
            if( 0 != sum )
               return false;
         }
      }
   }
}
