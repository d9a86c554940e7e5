/*
 * Wraps native functions linked into the iOS app so C# code can initialize the SDK, set and read
 * integer parameters by type, and send note events, with each public method forwarding its
 * arguments unchanged.
 */
using UnityEngine;
using System.Runtime.InteropServices;

public class iOSBridge {
	/// <summary>
	/// On Unity iOS, "__Internal" resolves each symbol from the statically linked app binary rather
	/// than from a separate library.
	/// </summary>
	[DllImport ("__Internal")]
	private static extern void _initSDK();
	
	[DllImport ("__Internal")]
	private static extern void _setParameter(int usbMidiType, int value);
	
	[DllImport ("__Internal")]
	private static extern int _getParameter(int usbMidiType);
	
	[DllImport ("__Internal")]
	private static extern void _note(int key, int velocity, bool open);
	
	public static void initSDK(){
		_initSDK();
	}
	
	public static void setParameter(int usbMidiType, int value){
		_setParameter(usbMidiType, value);
	}
	
	public static int getParameter(int usbMidiType){
		return _getParameter(usbMidiType);
	}
	
	public static void note(int key, int velocity, bool open){
		_note(key, velocity, open);
	}
}
