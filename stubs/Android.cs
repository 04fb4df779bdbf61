/**
 * Stand-in for Unity's Android player bridge: no Java here. A class's static fields hold what the
 * host put there with SetStatic, and Call runs the .NET method of that name on the object.
 */
using System.Collections.Generic;

namespace UnityEngine {

	public class AndroidJavaObject : System.IDisposable {
		/** no Java reference to release here */
		public void Dispose () {
		}

		public void Call (string methodName, params object[] args) {
			GetType ().GetMethod (methodName).Invoke (this, args);
		}
	}

	public class AndroidJavaClass : AndroidJavaObject {
		static Dictionary<string, object> statics = new Dictionary<string, object> ();
		string className;

		public AndroidJavaClass (string className) {
			this.className = className;
		}

		public T GetStatic<T> (string fieldName) {
			return (T) statics [className + "." + fieldName];
		}

		public void SetStatic<T> (string fieldName, T value) {
			statics [className + "." + fieldName] = value;
		}
	}
}
