/*
 * Maps a media type name to the storage extension the program uses for that type, and gives each
 * type a fixed integer code. getExtension trims and lowercases its input, compares it with six
 * known names in order, and returns the matching FileTypesExtension string. Any other name gets
 * the ".unknown" extension.
 */
using System;

namespace PELRARA
{
     public class FileTypes
     {
          /// <summary>
          /// Integer codes 1 to 6, one per type; getExtension does not read them.
          /// </summary>
          internal static readonly int mp4 = 1;
          internal static readonly int mp3 = 2;
          internal static readonly int pdf = 3;
          internal static readonly int epub = 4;
          internal static readonly int xml = 5;
          internal static readonly int swf = 6;

          /// <summary>
          /// Trim and ToLower run before each comparison, so " MP3 " becomes "mp3" and returns
          /// FileTypesExtension.mp3 (".eum"). A null type throws NullReferenceException at the
          /// first ToLower call.
          /// </summary>
          internal static String getExtension(String type)
          {
               if (type.ToLower().Trim().Equals("mp4"))
                    return FileTypesExtension.mp4;
               else if (type.ToLower().Trim().Equals("mp3"))
                    return FileTypesExtension.mp3;
               else if (type.ToLower().Trim().Equals("pdf"))
                    return FileTypesExtension.pdf;
               else if (type.ToLower().Trim().Equals("epub"))
                    return FileTypesExtension.epub;
               else if (type.ToLower().Trim().Equals("xml"))
                    return FileTypesExtension.xml;
               else if (type.ToLower().Trim().Equals("swf"))
                    return FileTypesExtension.swf;
               else
                    return FileTypesExtension.unknown;
          }
     }

     /// <summary>
     /// Extension strings that getExtension returns; only the last one, ".unknown", keeps a
     /// readable name.
     /// </summary>
     public class FileTypesExtension
     {
          internal static readonly String mp4 = ".eub";
          internal static readonly String mp3 = ".eum";
          internal static readonly String pdf = ".epd";
          internal static readonly String epub = ".epb";
          internal static readonly String xml = ".eml";
          internal static readonly String swf = ".ewf";
          internal static readonly String unknown = ".unknown";
     }
}
