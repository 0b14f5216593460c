// Stand-in for the Exocortex.DSP library (library not rebuilt): ComplexF and a forward FFT, handed on
// to the FftSharp package. Forward is the unscaled transform X[k] = sum x[n] e^(-2 pi i k n / N).
using System;
using System.Numerics;

namespace Exocortex.DSP
{
	public struct ComplexF
	{
		public float Re;
		public float Im;

		public ComplexF(float real, float imaginary) { Re = real; Im = imaginary; }
	}

	public enum FourierDirection { Forward = 1 }

	public static class Fourier
	{
		// Transforms the first length values of data in place; length must be a power of two.
		public static void FFT(ComplexF[] data, int length, FourierDirection direction)
		{
			var samples = new Complex[length];
			for (int i = 0; i < length; i++) samples[i] = new Complex(data[i].Re, data[i].Im);
			FftSharp.FFT.Forward(samples);
			for (int i = 0; i < length; i++) data[i] = new ComplexF((float)samples[i].Real, (float)samples[i].Imaginary);
		}
	}
}
