// Stand-in for the Bluetooth LE heart-rate plug-in's measurement packet (device not rebuilt): the pulse
// rate, and rrInterval with element 0 the count of intervals in the packet, then the intervals in ms.
using System.Collections.Generic;
using System.Linq;

public class HeartRate_Measurement
{
	public uint pulsrate;
	public HRM_EnergyExpended energyExpended;
	public HRM_EnergyExpended[] rrInterval = { (HRM_EnergyExpended)0 };
	public HR.BodySensorLocation SensorLocation;
	public HR.SensorContact SCStatus;

	public HeartRate_Measurement() { }

	internal HeartRate_Measurement(IList<ushort> intervals)
	{
		rrInterval = new[] { (HRM_EnergyExpended)intervals.Count }.Concat(intervals.Select(v => (HRM_EnergyExpended)v)).ToArray();
		pulsrate = (uint)System.Math.Round(60000.0 / intervals.Average(v => (double)v));
		SensorLocation = HR.BodySensorLocation.Chest;
		SCStatus = HR.SensorContact.Detected;
	}
}

// A 16-bit field of the packet (energy expended in kJ, an RR interval in ms, or the interval count).
public readonly struct HRM_EnergyExpended
{
	readonly ushort m_value;
	HRM_EnergyExpended(ushort value) { m_value = value; }
	public static implicit operator int(HRM_EnergyExpended v) => v.m_value;
	public static explicit operator HRM_EnergyExpended(int v) => new HRM_EnergyExpended((ushort)v);
	public override string ToString() => m_value.ToString();
}

namespace HR
{
	public enum BodySensorLocation { Other = 0, Chest = 1 }
	public enum SensorContact { NotSupported = 0, Detected = 3 }
}
