// Stand-in for the MiniJSON library: Json.Serialize and Json.Deserialize. Objects come back as
// Dictionary<string, object>, arrays as List<object>, integers as long, other numbers as double;
// numbers are written culture-invariant. Parsing hands on to System.Text.Json.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace MiniJSON {
	public static class Json {
		/// <summary>
		/// The parsed value, or null when the text is not JSON.
		/// </summary>
		public static object Deserialize( string json ) {
			if( json == null ) {
				return null;
			}
			try {
				using( JsonDocument document = JsonDocument.Parse( json ) ) {
					return Convert( document.RootElement );
				}
			} catch( JsonException ) {
				return null;
			}
		}

		static object Convert( JsonElement element ) {
			switch( element.ValueKind ) {
				case JsonValueKind.Object:
					Dictionary<string, object> table = new Dictionary<string, object>();
					foreach( JsonProperty property in element.EnumerateObject() ) {
						table[ property.Name ] = Convert( property.Value );
					}
					return table;
				case JsonValueKind.Array:
					List<object> list = new List<object>();
					foreach( JsonElement item in element.EnumerateArray() ) {
						list.Add( Convert( item ) );
					}
					return list;
				case JsonValueKind.String:
					return element.GetString();
				case JsonValueKind.Number:
					long integer;
					if( element.TryGetInt64( out integer ) ) {
						return integer;
					}
					return element.GetDouble();
				case JsonValueKind.True:
					return true;
				case JsonValueKind.False:
					return false;
				default:
					return null;
			}
		}

		public static string Serialize( object value ) {
			StringBuilder builder = new StringBuilder();
			Write( builder, value );
			return builder.ToString();
		}

		static void Write( StringBuilder builder, object value ) {
			if( value == null ) {
				builder.Append( "null" );
			} else if( value is string text ) {
				builder.Append( JsonSerializer.Serialize( text ) );
			} else if( value is bool flag ) {
				builder.Append( flag ? "true" : "false" );
			} else if( value is IDictionary table ) {
				builder.Append( '{' );
				bool first = true;
				foreach( DictionaryEntry entry in table ) {
					if( !first ) {
						builder.Append( ',' );
					}
					first = false;
					Write( builder, entry.Key.ToString() );
					builder.Append( ':' );
					Write( builder, entry.Value );
				}
				builder.Append( '}' );
			} else if( value is IList list ) {
				builder.Append( '[' );
				for( int i = 0; i < list.Count; i++ ) {
					if( i > 0 ) {
						builder.Append( ',' );
					}
					Write( builder, list[ i ] );
				}
				builder.Append( ']' );
			} else if( value is float f ) {
				builder.Append( f.ToString( "R", CultureInfo.InvariantCulture ) );
			} else if( value is double d ) {
				builder.Append( d.ToString( "R", CultureInfo.InvariantCulture ) );
			} else if( value is int || value is long || value is short || value is byte || value is uint || value is ulong ) {
				builder.Append( System.Convert.ToString( value, CultureInfo.InvariantCulture ) );
			} else {
				Write( builder, value.ToString() );
			}
		}
	}
}
