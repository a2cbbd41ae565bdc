/*
 * Parses the image description string stored in the database into key/value pairs. It exposes
 * width, height, format, resolution, file size and depth as properties. Width and height are
 * parsed to integers on first read; an item counts as an image only when both are positive.
 */
using System;

using Se.AlteTec;

namespace ImageStoreNET.Classes.Data
{
	public class FormatInfo : HashtableString
	{
		/// <summary>
		/// -1 marks "not parsed yet"; a missing or unparsable value becomes 0 and is then cached.
		/// </summary>
		int _width = -1;
		int _height = -1;

		public int Width
		{
			get 
			{ 
				if(_width == -1)
				{
					_width = StringUtil.ToInt32(this["width"], 0); 
				}
				return _width; 
			}
		}

		public int Height
		{
			get 
			{ 
				if(_height == -1)
				{
					_height = StringUtil.ToInt32(this["height"], 0); 
				}
				return _height; 
			}
		}

		public string Format
		{
			get { return this["format"]; }
		}

		public string Dpi
		{
			get { return this["resolution"]; }
		}

		public string FileSize
		{
			get { return this["filesize"]; }
		}

		public string Depth
		{
			get { return this["depth"]; }
		}

		public bool IsImage
		{
			get { return Width>0 && Height>0; }
		}

		public FormatInfo()
		{}

		/// <summary>
		/// Creates an instance by parsing the string from the database. Format example: "&lt;Image&gt; &lt;width&gt;1280&lt;/width&gt; &lt;height&gt;1024&lt;/height&gt;... &lt;/Image&gt;"
		/// </summary>
		/// <param name="data"></param>
		public FormatInfo(string data)
		{
			if(data != null)
			{
				data = data.Replace("<Image>", "").Replace("</Image>", "");

				// Trace for "<width>1280</width><height>1024</height>": the first "</" is at index
				// 11, so substr is "<width>1280<", the key is "width" and the value is "1280".
				// data then continues after "</width>", and the loop ends when no closing tag is
				// left.
				while(data.IndexOf("</") != -1)
				{
					string substr = data.Substring(0, data.IndexOf("</")+1);
					string keyStr = substr.Substring(substr.IndexOf("<")+1, substr.IndexOf(">")-substr.IndexOf("<")-1);
					string valueStr = substr.Substring(substr.IndexOf(">")+1);
					valueStr = valueStr.Substring(0, valueStr.IndexOf("<"));
								 
					this.Add(keyStr, valueStr);
					data = data.Substring(data.IndexOf("</"+keyStr+">")+(("</"+keyStr+">").Length));
				}
			}
		}
	}
}
