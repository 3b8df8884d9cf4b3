/*
 * Wraps text into lines of at most count characters, breaking at the first newline or else the
 * last space in each window and dropping that character, or cutting hard when neither occurs.
 */
using UnityEngine;

public class Strings  
{
	public Strings()
	{

	}

	public static string AlignText(string text, int count, out int lines)
	{
		if (text == null) 
		{
			lines = 0;
			return null;
		}

		int numLetters = text.Length;
		string result = string.Empty;
		lines = 0;
		
		for (int start=0; start<numLetters; ) 
		{
			
			// The last window is kept whole: "ab cd ef" with count 5 gives "ab\ncd ef" and 2
			// lines.
			int end = start + count >= numLetters ? numLetters : start + count;
			
			int delimiter = end;
			int next = end;
			
			if (end != numLetters)
			{
				for (int i = start; i < end; ++i) 
				{
					if (text [i] == '\n') 
					{
						delimiter = i;
						next = i+1;
						break;
					} 
					
					if (text [i] == ' ') 
					{
						delimiter = i;
						next = i+1;
					}
				}
			}
			
			if (start != 0) result += "\n";
			result += text.Substring(start, delimiter-start);
			start = next;
			
			++ lines;
		}
		
		return result;
	}
}
