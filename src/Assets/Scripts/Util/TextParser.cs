/*
 * Splits text into tokens separated by newline, space or tab. A double-quoted run is kept as one
 * token, and everything from // to the end of the line is skipped. Callers walk the tokens with a
 * cursor that starts at -1, so Next must be called before the first GetToken. The multi-value
 * getters call Next themselves and leave the cursor on their last component.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using System.Globalization;


public class TextParser {
	
	private char[] m_Buffer;
	/// <summary>
	/// Analyze appends to this list and the cursor is never reset, so a second load keeps the
	/// earlier tokens and the cursor position.
	/// </summary>
	private ArrayList m_Tokens = new ArrayList();
	
	private int m_iToken = -1;
	
	public TextParser() {}
	
	/// <summary>
	/// When isDownloaded is true, data is the text itself; otherwise it is a file path, read line
	/// by line with each line ending in "\n".
	/// </summary>
	public void Load(bool isDownloaded, string data)
	{
		string m_Data = string.Empty;
		string line = string.Empty;
		if(isDownloaded)
		{
			m_Data = data;
		}
		else
		{
			StreamReader reader = new StreamReader(data);
			while((line = reader.ReadLine()) != null)
				m_Data = m_Data + line + "\n";
			reader.Close();
		}
		
		m_Buffer = m_Data.ToCharArray();

		Analyze();
	}

	public void LoadFromBuffer(string sBuffer)
	{
		m_Buffer  = sBuffer.ToCharArray();
		Analyze();
	}
	
	private void Analyze() {
		// A single token may hold at most 4096 characters; a longer one overruns this buffer and
		// throws.
		char[] tokenBuf = new char[4096];
		int ibuf = 0;
		bool quoted = false;
		
		for(int i=0; i<m_Buffer.Length; i++) {
			// ignore comments
			if( !quoted && m_Buffer[i] == '/' && i<(m_Buffer.Length-1) && m_Buffer[i+1] == '/' ) 
			{
				// The skip stops on the '\n', which then ends the current token like any other
				// separator.
				while( m_Buffer[i] != '\n' ) 
				{
					i++;
					if(i>=m_Buffer.Length)
						break;
				}
				if(i>=m_Buffer.Length)
					break;
			}
			
			// The opening quote is skipped, and only a closing quote ends the token. For example,
			// "a b" gives the single token a b, while "" gives no token because the buffer is
			// empty.
			if(!quoted && m_Buffer[i] == '\"') {
				quoted = true;
				i++;
			}
			
			
			if( !quoted && (m_Buffer[i]=='\n'||m_Buffer[i]==' '||m_Buffer[i]=='\t') ||
					quoted && m_Buffer[i]=='\"' )
			{
				if(ibuf>0) {
					m_Tokens.Add(new string(tokenBuf,0,ibuf));
					
					ibuf = 0;
				}
				quoted = false;
				continue;
			}
			
			tokenBuf[ibuf] = m_Buffer[i];
			ibuf++;
		}
	}
	
	/// <summary>
	/// Returns false once the cursor passes the last token; GetToken then throws.
	/// </summary>
	public bool Next() {
		m_iToken++;
		return m_iToken < m_Tokens.Count;
	}

	public bool IsToken(string sText) {
		return sText == GetToken();
	}

	public string GetToken() {
		return (string)m_Tokens[m_iToken];
	}
	
	public int GetInt() {
		return int.Parse(GetToken());
	}

	public float GetFloat() {	
		// The invariant culture parses "1.5" the same on every device locale; GetInt uses the
		// current culture.
		return float.Parse(GetToken(), CultureInfo.InvariantCulture);
	}
	
	public Vector2 GetVector2() {
		float x = GetFloat();
		Next();
		float y = GetFloat();
		return new Vector2(x, y);
	}
	
	public Vector3 GetVector3() {
		float x = GetFloat();
		Next();
		float y = GetFloat();
		Next();
		float z = GetFloat();
		return new Vector3(x, y, z);
	}
	
	/// <summary>
	/// Channels are read as 0 to 255; for example, 255 128 0 gives (1, 0.502, 0, 1).
	/// </summary>
	public Color GetColorRGB() {
		float r = GetFloat()/255f;
		Next();
		float g = GetFloat()/255f;
		Next();
		float b = GetFloat()/255f;
		return new Color(r, g, b, 1);
	}
	
	public Color GetColorRGBA() {
		float r = GetFloat()/255f;
		Next();
		float g = GetFloat()/255f;
		Next();
		float b = GetFloat()/255f;
		Next();
		float a = GetFloat()/255f;
		return new Color(r, g, b, a);
	}


	public void LogTokens()
	{
		for(int i=0; i<m_Tokens.Count; i++)
		{
			Debug.Log((string)m_Tokens[i]);
		}		
	}
	
}
