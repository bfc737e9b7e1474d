/*
 * Reads a text file line by line without loading it whole: each enumeration, filtered or not,
 * opens its own StreamReader on Path and yields lines lazily. The reader closes when the loop
 * finishes or the enumerator is disposed, and a missing file throws only once enumeration starts.
 */
namespace Jaldetia.Configurator.Utils {
    using System;
	using System.IO;
	using System.Collections;

	/// <summary>
	/// Good for reading huge text files.
	/// </summary>
	public class TextFileReader : IEnumerable{
		private string _path;

		public TextFileReader(string path){
			_path = path;
		}

		public string Path{
			get{return _path;}
		}

        public IEnumerable GetLongLines(int minLength) {
            using (StreamReader sr = new StreamReader(Path)) {
                while (sr.Peek() >= 0) {
                    string line = sr.ReadLine();
                    // Lines are measured before any trimming, so leading and trailing whitespace
                    // counts toward minLength.
                    if (line.Length >= minLength) {
                        yield return line;
                    }
                }
            }
        }

		public IEnumerable GetUncommentedLines(string commentString){
			using (StreamReader sr = new StreamReader(Path)){
				while (sr.Peek() >= 0){
					string line = sr.ReadLine();
                    line = line.Trim();
					// Lines are trimmed first, so an indented comment is skipped too; a line is
					// dropped only if it starts with commentString, so with # the line a # b is
					// kept. An empty commentString matches at 0 and drops every line.
					if (line.Length > 0 && line.IndexOf(commentString) != 0){
						yield return line;
					}
				}
			}
		}

		public IEnumerator GetEnumerator(){
			using(StreamReader sr = new StreamReader(Path)){
				while(sr.Peek() >= 0){
					yield return sr.ReadLine();
				}
			}
		}

	
	}
}
