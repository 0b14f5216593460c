// Stand-in for the Bluetooth LE heart-rate plug-in's entry point (device not rebuilt): no radio, one
// stand-in sensor (BleDevice.cs) that a scan finds, that connects and syncs when asked, and that then
// replays RR intervals from a file. The plug-in's callbacks arrive on the engine's frame loop, through
// a hidden object that Initialize puts in the world; when the player tears that object down, the
// plug-in's subscribers, scan and sensor go with it.
// Settings: HRM_NAME and HRM_ADDRESS name the sensor; HRM_RR_FILE is the file it replays.
using System;
using System.Collections.Generic;
using UnityEngine;

// Raw codes of the scan event; the game compares them as ints (0, 3, 4).
public enum scanReason
{
	CAN_DISCOVER = 0,      // Bluetooth is usable
	UNINITIALIZED = 1,     // Initialize was not called
	POWER_OFF = 3,         // Bluetooth is off
	INVALID_DISCOVER = 4,  // the scan period ran out
}

// Raw codes of the disconnect event; the game compares them as ints (8).
public enum disconnectReason
{
	LINK_LOSS = 1,             // the sensor went silent
	DISCONNECT_COMPLETE = 8,   // the app asked for the disconnect
}

public class BluetoothLEPluginException : Exception
{
	public BluetoothLEPluginException(string message) : base(message) { }
}

public static class BluetoothLEPlugin
{
	public delegate void BleDeviceFound(BleDevice device);
	public delegate void BleDeviceScan(int reason, bool startScanAgain);
	public delegate void BleDeviceConnect(BleDevice device);
	public delegate void BleDeviceDisconnect(int reason, BleDevice device);
	public delegate void BleReadyForSync(BleDevice device);
	public delegate void HRControlPointFeature();

	public static event BleDeviceFound BleDeviceFoundEvent;
	public static event BleDeviceScan BleDeviceScanEvent;
	public static event BleDeviceConnect BleDeviceConnectEvent;
	public static event BleDeviceDisconnect BleDeviceDisconnectEvent;
	public static event BleReadyForSync BleReadyForSyncEvent;
	// The stand-in sensor has no HR control point, so this is never raised.
	public static event HRControlPointFeature HRControlPointFeatureEvent;

	internal static bool s_logging;
	internal static BlePump s_pump;
	internal static HeartRate s_sensor;
	static float s_scanEnd = -1f;

	static bool Initialized => s_pump != null;

	public static void Initialize(bool logging)
	{
		s_logging = logging;
		if (Initialized) return;
		var go = new GameObject("BluetoothLEPlugin") { hideFlags = HideFlags.HideAndDontSave };
		UnityEngine.Object.DontDestroyOnLoad(go);
		s_pump = go.AddComponent<BlePump>();
		s_sensor = new HeartRate(Setting("HRM_NAME", "Stand-in HRM"), Setting("HRM_ADDRESS", "02:00:00:00:00:01"));
		Log("initialized, sensor " + s_sensor.Name + " " + s_sensor.Adress);
	}

	// Scans for the given seconds; the sensor, while in range and its recording readable, is reported once per scan.
	public static void Scan(int seconds)
	{
		if (!Initialized) throw new BluetoothLEPluginException("BluetoothLEPlugin: Scan before Initialize");
		s_scanEnd = Time.time + seconds;
		HeartRate sensor = s_sensor;
		if (sensor.m_inRange && sensor.ReadRecording()) Post(() => { if (Scanning) BleDeviceFoundEvent?.Invoke(sensor); });
	}

	// Reports the adapter's state through the scan event.
	public static void CheckBLEStatus()
	{
		if (Initialized) BleDeviceScanEvent?.Invoke((int)scanReason.CAN_DISCOVER, true);
		else BleDeviceScanEvent?.Invoke((int)scanReason.UNINITIALIZED, false);
	}

	// The stand-in adapter is never off: nothing to switch on.
	public static void EnableBluetooth() { }

	internal static bool Scanning => s_scanEnd >= 0f;
	internal static void StopScan() => s_scanEnd = -1f;

	internal static void Post(Action a) => s_pump.m_pending.Add(a);

	internal static void RaiseConnect(BleDevice d) => BleDeviceConnectEvent?.Invoke(d);
	internal static void RaiseReadyForSync(BleDevice d) => BleReadyForSyncEvent?.Invoke(d);
	internal static void RaiseDisconnect(disconnectReason reason, BleDevice d) => BleDeviceDisconnectEvent?.Invoke((int)reason, d);

	// Called each frame by the pump: the scan period runs out in scaled game time.
	internal static void CheckScanTimeout()
	{
		if (!Scanning || Time.time < s_scanEnd) return;
		StopScan();
		BleDeviceScanEvent?.Invoke((int)scanReason.INVALID_DISCOVER, false);
	}

	// The player destroyed the plug-in's object: the plug-in shuts down.
	internal static void Shutdown()
	{
		BleDeviceFoundEvent = null; BleDeviceScanEvent = null; BleDeviceConnectEvent = null;
		BleDeviceDisconnectEvent = null; BleReadyForSyncEvent = null; HRControlPointFeatureEvent = null;
		HeartRate.ClearSubscribers();
		s_pump = null; s_sensor = null; s_scanEnd = -1f;
	}

	internal static void Log(string msg) { if (s_logging) Debug.Log("[BLE stand-in] " + msg); }

	static string Setting(string name, string fallback)
	{
		string v = Environment.GetEnvironmentVariable(name);
		return string.IsNullOrEmpty(v) ? fallback : v;
	}
}

// The plug-in's hidden object: runs the queued callbacks and the sensor's stream on the frame loop.
internal sealed class BlePump : MonoBehaviour
{
	internal readonly List<Action> m_pending = new List<Action>();

	void Update()
	{
		// Callbacks queued while these run wait for the next frame.
		var now = m_pending.ToArray();
		m_pending.Clear();
		foreach (var a in now)
		{
			try { a(); }
			catch (Exception e) { Debug.LogException(e); }
		}
		BluetoothLEPlugin.CheckScanTimeout();
		BluetoothLEPlugin.s_sensor?.Stream();
	}

	void OnDestroy()
	{
		if (BluetoothLEPlugin.s_pump == this) BluetoothLEPlugin.Shutdown();
	}
}
