/*
 * Holds device state in static fields and notifies subscribers when it changes. Each setter stores
 * the value first and then passes it to the matching subscriber, if one is set. Full-screen
 * changes and settings requests go out the same way and are skipped when no subscriber is set. The
 * capability checks report a touchscreen, a keyboard and an accelerometer as present.
 */
using System;
using TorriRo.WindowsPlugin;

namespace TorriRo.WindowsPlugin
{
	public class DeviceSettings
	{
		
		// Screen full screen change related delegates
		public static Action ScreenResizedNotFullScreen = null;
		public static Action ScreenResizedIsFullScreen = null;
		
		public static Action<float> OnLeanSensitivityChanged;
		public static Action<float> OnSoundVolumeChanged;
		public static Action<float> OnMusicVolumeChanged;
		
		public static Action OnSettingsRequested;
		
		// Values to bind in the code
		public static float LeanSensitivity;
		public static float SoundVolume;
		public static float MusicVolume;
		
		
		/// Sends the full screen fire event
		public static void FireFullScreen() 
		{
			// The null check keeps a missing subscriber from throwing a NullReferenceException.
			if (ScreenResizedIsFullScreen != null) 
			{
				ScreenResizedIsFullScreen();
			}
		}
		
		public static void FireNotFullScreen() 
		{
			if (ScreenResizedNotFullScreen != null) 
			{
				ScreenResizedNotFullScreen();	
			}
		}
		
		public static void RequestSettings()
		{
			if(OnSettingsRequested != null)
			{
				// Utility.DispatchAction invokes the delegate directly on the caller's thread.
				Utility.DispatchAction(OnSettingsRequested);
			}
		}
		
		public static bool HasTouchscreen() 
		{
			return true;
		}
		public static bool HasKeyboard() 
		{
			return true;
		}
		public static bool HasAccelerometer() 
		{
			return true;	
		}
		
		public static void SetLeanSensitivity(float value)
		{
			// The field is written before the notification, so a handler that reads
			// DeviceSettings.LeanSensitivity sees the new value; no range check is applied.
			DeviceSettings.LeanSensitivity = value;
			if(OnLeanSensitivityChanged != null)
			{
				OnLeanSensitivityChanged(DeviceSettings.LeanSensitivity);	
			}
		}
			
		public static void SetSoundVolume(float value)
		{
				
			DeviceSettings.SoundVolume = value;
			if(OnSoundVolumeChanged != null)
			{
				OnSoundVolumeChanged(DeviceSettings.SoundVolume);
			}
		}
		
		public static void SetMusicVolume(float value)
		{
			DeviceSettings.MusicVolume = value;
			if(OnMusicVolumeChanged != null)
			{
				OnMusicVolumeChanged(DeviceSettings.MusicVolume);
			}
		}

	}
}
