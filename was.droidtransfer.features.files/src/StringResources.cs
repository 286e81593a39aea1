/*
 * Looks up strings by integer id in a table read from an embedded resource stream. The table is
 * built once, when the nested loader's singleton is first used. Each id is derived from the byte
 * offset where its string starts.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;

internal sealed class StringResources
{
	public static string GetString( int id )
		=> ResourceLoader.Instance.Lookup( id );

	public static string XorDecode( int key )
	{
		char[] chars = "çëåå".ToCharArray();

		// Each char is XORed with 138 and with the key; the loader always passes key 0.
		for( int i = chars.Length - 1 ; i >= 0 ; i-- )
			chars[ i ] = ( char ) ( chars[ i ] ^ 138 ^ key );

		return new string( chars );
	}

	private sealed class ResourceLoader
	{
		/// <summary>
		/// This must stay above Instance, because static initializers run in textual order and the
		/// constructor calls decoder.
		/// </summary>
		private static readonly StringDecoder decoder = XorDecode;
		public static readonly ResourceLoader Instance = new ResourceLoader();

		private readonly Dictionary<int, string> strings;

		private ResourceLoader()
		{
			Stream stream = StreamDecorator.Decorate(
				Assembly.GetExecutingAssembly().GetManifestResourceStream( decoder( 0 ) ) );
			long length = stream.Length;
			BinaryReader reader = new BinaryReader( stream );

			strings = new Dictionary<int, string>();

			// Each ReadString advances Position, so the loop ends at the stream's end. The string
			// at offset 0 gets id (0 + 49) ^ 16655 = 16702. An id that matches no string offset
			// makes Lookup throw KeyNotFoundException.
			while( stream.Position < length )
				strings.Add( ( ( int ) stream.Position + 49 ) ^ 16655 , reader.ReadString() );
		}

		public string Lookup( int id )
			=> strings[ id ];
	}

	private delegate string StringDecoder( int key );
}
