/*
 * Exposes print, println, open, flush and close calls over CString or string text. The string
 * overloads forward to the CString ones, and open and checkError report the isError_ flag, which
 * the constructor clears.
 */
namespace as400recio {
	public class PrintWriter {
		public PrintWriter(CString fileName) {
			isError_ = false;
		}
		public void print(CString s) {
		}
		public void println(CString s) {
		}
		public void print(string s) {
			print(new CString(s));
		}
		public void println(string s) {
			println(new CString(s));
		}
		public void print(char aChar) {
			print(new CString(aChar, 1));
		}
		public bool open(string fileName) {
			return open(new CString(fileName));
		}
		public bool open(CString fileName) {
			return isError_;
		}
		public void close() {
		}
		public bool checkError() {
			return isError_;
		}
		public void flush() {
		}

		private bool isError_;
	}
}
