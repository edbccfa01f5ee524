// Stand-in for UnityEngine.TextAsset: a text file asset.
namespace UnityEngine
{
	/// <summary>Text content loaded as an asset (through Resources).</summary>
	public class TextAsset : Object
	{
		readonly string content;

		public TextAsset() : this("") { }

		public TextAsset(string text)
		{
			content = text ?? "";
		}

		public string text { get { return content; } }

		public override string ToString()
		{
			return content;
		}
	}
}
