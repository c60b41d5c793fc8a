using System.Runtime.CompilerServices;
using zenmelor.decrypter;
using IKVM.Attributes;
using java.lang;
using java.util;


namespace zenmelor.decrypter
{
    public class Converter : java.lang.Object
    {
        [LineNumberTable(6)]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public Converter()
		{
        }

        [LineNumberTable(new byte[]
		{
			159, 152, 102, 134, 159, 
			10, 166, 145, 139, 127, 
			1, 159, 17, 127, 9, 
			159, 11
		})]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void main(string[] args)
		{
			string token = "TKN1663";
			string contentPath = "C:/Android/data/in.zenmelor.contentsecurityplayer/files/media/Sample Content Structure- CSAN/National issues/Anna Hazare.eum";
		    ConvertAndAdd convertAndAdd = new ConvertAndAdd("D:/", "STU_3", "asd", "203.0.113.52", 5558, "Windows", "Windows");
			string macAddress = "7845C4061E59";
			long timeInMillis = Calendar.getInstance(Locale.getDefault()).getTimeInMillis();
			int status = convertAndAdd.startReEncryption(macAddress, contentPath, token);
			java.lang.System.@out.println(new java.lang.StringBuilder("Converter.main() temp: ").append(status).toString());
			java.lang.System.@out.println(new java.lang.StringBuilder("With Mac Rencryption Time taken: ").append(Calendar.getInstance(Locale.getDefault()).getTimeInMillis() - timeInMillis).toString());
			java.lang.System.@out.println(new java.lang.StringBuilder("Converter.enclosing_method(): ").append(Token.getInstance().getToken()).toString());
			java.lang.System.@out.println(new java.lang.StringBuilder("Converter.enclosing_method(): ").append(Token.getInstance().getSecurityKey()).toString());
		}
	}
}
