// Stand-in for the Bluetooth LE heart-rate plug-in's devices (device not rebuilt): BleDevice is a found
// device that connects when asked; HeartRate is the one stand-in sensor. Once synced it delivers, packet
// by packet at the pace the intervals give in scaled game time, the RR intervals (milliseconds, one a
// line) of the file named by the setting HRM_RR_FILE (default: sample_rr.txt beside this assembly),
// with the pulse rate they imply; a scan doesn't find it while that file can't be read. At the end of the
// file the sensor goes silent and the link is lost.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

public class BleDevice
{
	public string Name { get; }
	public string Adress { get; }
	public string DeviceServUUID { get; }

	internal bool m_inRange = true;
	internal bool m_connected;

	internal BleDevice(string name, string address, string serviceUuid)
	{
		Name = name;
		Adress = address;
		DeviceServUUID = serviceUuid;
	}

	// The scan stops; the link comes up on the next frame and the device is ready for sync the frame after.
	public void Connect()
	{
		BluetoothLEPlugin.StopScan();
		if (!m_inRange) return;
		BluetoothLEPlugin.Log("connecting " + Adress);
		BluetoothLEPlugin.Post(() =>
		{
			m_connected = true;
			BluetoothLEPlugin.RaiseConnect(this);
			BluetoothLEPlugin.Post(() => { if (m_connected) BluetoothLEPlugin.RaiseReadyForSync(this); });
		});
	}

	public void Disconnect()
	{
		if (!m_connected) return;
		LinkDown();
		BluetoothLEPlugin.Post(() => BluetoothLEPlugin.RaiseDisconnect(disconnectReason.DISCONNECT_COMPLETE, this));
	}

	internal virtual void LinkDown() => m_connected = false;
}

public class HeartRate : BleDevice
{
	// The heart-rate service's UUID from the Bluetooth SIG numbers (0x180D).
	const string c_heartRateService = "0000180d-0000-1000-8000-00805f9b34fb";

	public delegate void HRMDataReceived();
	public static event HRMDataReceived OnHRMDataReceived;

	HeartRate_Measurement m_last = new HeartRate_Measurement();
	List<ushort> m_rr;
	int m_next;
	double m_lastBeatAt;
	bool m_synced;

	internal HeartRate(string name, string address) : base(name, address, c_heartRateService) { }

	internal static void ClearSubscribers() => OnHRMDataReceived = null;

	// Starts the notifications: the recording plays from now.
	public void Sync(bool logging)
	{
		if (!m_connected) return;
		m_next = 0;
		m_lastBeatAt = Time.time;
		m_synced = true;
		BluetoothLEPlugin.Log("syncing " + m_rr.Count + " intervals");
	}

	// Stops the notifications and drops the last packet.
	public void Reset()
	{
		m_synced = false;
		m_last = new HeartRate_Measurement();
	}

	public HeartRate_Measurement GetHeartRateMeasurement() => m_last;

	internal override void LinkDown()
	{
		base.LinkDown();
		m_synced = false;
	}

	// Each frame: the beats whose interval has elapsed go out in one packet; after the last one the
	// sensor is silent and out of range, and the link is lost.
	internal void Stream()
	{
		if (!m_synced) return;
		var beats = new List<ushort>();
		while (m_next < m_rr.Count && m_lastBeatAt + m_rr[m_next] / 1000.0 <= Time.time)
		{
			m_lastBeatAt += m_rr[m_next] / 1000.0;
			beats.Add(m_rr[m_next++]);
		}
		if (m_next == m_rr.Count)
		{
			m_inRange = false;
			LinkDown();
			BluetoothLEPlugin.Post(() => BluetoothLEPlugin.RaiseDisconnect(disconnectReason.LINK_LOSS, this));
		}
		if (beats.Count == 0) return;
		m_last = new HeartRate_Measurement(beats);
		OnHRMDataReceived?.Invoke();
	}

	// Reads the recording when a scan looks for the sensor; a sensor whose file can't be read is not found.
	internal bool ReadRecording()
	{
		try { m_rr = ReadIntervals(RRFile()); return true; }
		catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is FormatException)
		{
			BluetoothLEPlugin.Log("not found: can't read " + RRFile() + ": " + e.Message);
			return false;
		}
	}

	static string RRFile()
	{
		string file = Environment.GetEnvironmentVariable("HRM_RR_FILE");
		if (!string.IsNullOrEmpty(file)) return file;
		return Path.Combine(Path.GetDirectoryName(typeof(HeartRate).Assembly.Location), "BluetoothLE", "sample_rr.txt");
	}

	static List<ushort> ReadIntervals(string file)
	{
		var rr = new List<ushort>();
		foreach (string line in File.ReadAllLines(file))
			if (line.Trim().Length > 0) rr.Add(ushort.Parse(line.Trim(), CultureInfo.InvariantCulture));
		return rr;
	}
}
