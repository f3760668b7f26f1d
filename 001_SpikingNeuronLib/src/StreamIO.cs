using System;
using System.Collections.Generic;
using System.IO;
using System.ComponentModel;
using System.Xml.Serialization;

namespace SpikingNeuronLib
{
  public class StreamIO
  {
    // Reads a version number prefixed by 'V', or returns 0 if there is none
    public static double CheckVersion (StreamReader reader)
    { 
      double version = 0 ;
      int i = reader.Peek();
      // Peek leaves the stream untouched, so input without a leading 'V' is still there for the
      // next read and the result stays 0.
      if (i >= 0 && ((char)i) == 'V') {
        reader.Read();
        // This throws if nothing but white space follows the 'V'.
        version = ScanStreamForType<double>(reader) ;
        }
      return version ;
      }
    // Read input stream up until the first white space after
    // a non-white space for data of type T.
    // Returns type Nullable (T?)
    public static T? ScanStream<T>(StreamReader reader) where T : struct 
    {
      int i, j;
      List<char> cl = new List<char> (10) ;
      ushort c;
      sbyte b;
      T? t = null;
      // Move past any white space
      j = reader.Peek();
      // This skips all leading white space, including newlines, so a token may begin on a later
      // line.
      if (j >= 0) while (char.IsWhiteSpace ((char)j)) {
        reader.Read();
        j = reader.Peek();
        if (j < 0) break;
        }
      // Read all the characters until the next white space
      // exclusing a "-" charcter other than the first.
       i = reader.Peek() ;
      if (i >= 0) do {
        b = (sbyte)i;
        c = (ushort)b;
        // A '-' ends the token unless it is the first character, so "12-5" reads as 12 and leaves
        // "-5" in the stream.
        if (char.IsWhiteSpace ((char)c)
          || (b == '-' && cl.Count > 0)) break;
        cl.Add((char)c);
        reader.Read();
        i = reader.Peek();
        } while (i >= 0);
      // At end of stream, or with only white space left, the result is null and not default(T).
      if (cl.Count > 0) {
        TypeConverter tc = TypeDescriptor.GetConverter(typeof(T));
        // Text that T's converter cannot parse makes this throw, and the characters stay consumed.
        t = (T)tc.ConvertFromString(new string(cl.ToArray()));
        }
      return t;
      }
    // version without null return type
    public static T ScanStreamForType<T>(StreamReader reader) where T : struct
      {
      // Null means no token was found; this turns that into an exception.
      T? value = ScanStream<T>(reader) ;
      if (value != null) return value.Value;
      else throw new System.ArgumentException("Read error in ScanStream()") ;
      }
    }
  }
