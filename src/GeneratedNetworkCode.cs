using UnityEngine.Networking;

namespace Unity
{
	/// <summary>
	/// The readers and writers that Unity's network weaver writes for int arrays.
	/// </summary>
	public class GeneratedNetworkCode
	{
		public static int[] _ReadArrayInt32_None(NetworkReader reader)
		{
			int count = reader.ReadInt16();
			int[] array = new int[count];
			for (int i = 0; i < count; i++)
			{
				array[i] = (int)reader.ReadPackedUInt32();
			}
			return array;
		}

		public static void _WriteArrayInt32_None(NetworkWriter writer, int[] value)
		{
			if (value == null)
			{
				writer.Write((short)0);
				return;
			}
			writer.Write((short)value.Length);
			for (int i = 0; i < value.Length; i++)
			{
				writer.WritePackedUInt32((uint)value[i]);
			}
		}
	}
}
