using UnityEngine;

/// <summary>
/// Complementary filter that blends gyro-integrated orientation with an accelerometer plus compass
/// orientation, all angles in radians.
/// </summary>
public class SensorFusionAndroid
{
	private float timestamp;
	public bool gyroUsed;
	public float lastOmega;
	public Vector3 gyro = Vector3.zero;
	public float[] gyroMatrix = new float[9];
	public Vector3 gyroOrientation = Vector3.zero;
	public Vector3 magnet = Vector3.zero;
	public Vector3 accel = Vector3.zero;
	public Vector3 accMagOrientation = Vector3.zero;
	public Vector3 fusedOrientation = Vector3.zero;
	public Vector3 fusedOrientationToGet = Vector3.zero;
	public float[] rotationMatrix = new float[9];
	public static float EPSILON = 0.03f;
	public static int TIME_CONSTANT = 30;
	public static float FILTER_COEFFICIENT = 0.98f;
	private bool initState = true;

	/// <summary>
	/// Resets the gyro matrix to identity and zero angles before the first accel/mag orientation
	/// arrives and seeds it.
	/// </summary>
	public void startFusion()
	{
		gyroOrientation[0] = 0f;
		gyroOrientation[1] = 0f;
		gyroOrientation[2] = 0f;
		gyroMatrix[0] = 1f;
		gyroMatrix[1] = 0f;
		gyroMatrix[2] = 0f;
		gyroMatrix[3] = 0f;
		gyroMatrix[4] = 1f;
		gyroMatrix[5] = 0f;
		gyroMatrix[6] = 0f;
		gyroMatrix[7] = 0f;
		gyroMatrix[8] = 1f;
		this.initListeners();
	}

	public void initListeners()
	{
		Input.gyro.enabled = true;
		Input.compass.enabled = true;
	}

	/// <summary>
	/// Order matters: accel/mag orientation must be computed before the gyro step, which seeds from
	/// it, and both before fusion.
	/// </summary>
	public void FixedUpdate()
	{
		this.magnet = Input.compass.rawVector;
		this.accel = Input.acceleration;
		this.calculateAccMagOrientation();
		this.gyroFunction();
		this.calculateFusedOrientation();
	}

	public void calculateAccMagOrientation()
	{
		// When gravity and the magnetic field are nearly parallel no matrix is produced and the
		// previous accMagOrientation is kept.
		if (SensorFusionAndroid.getRotationMatrix(ref this.rotationMatrix, this.accel, this.magnet))
		{
			SensorFusionAndroid.getOrientation9(this.rotationMatrix, ref this.accMagOrientation);
		}
	}

	private void getRotationVectorFromGyro(Vector3 gyroValues, ref Vector4 deltaRotationVector, float timeFactor)
	{
		float[] array = new float[3];
		array[0] = 0f;
		array[1] = 0f;
		array[2] = 0f;
		// Angular speed in rad/s; below EPSILON the axis stays zero, so the delta rotation has no
		// vector part and gyroUsed is false.
		float num = Mathf.Sqrt(gyroValues[0] * gyroValues[0] + gyroValues[1] * gyroValues[1] + gyroValues[2] * gyroValues[2]);
		if (num > SensorFusionAndroid.EPSILON)
		{
			array[0] = gyroValues[0] / num;
			array[1] = gyroValues[1] / num;
			array[2] = gyroValues[2] / num;
			this.gyroUsed = true;
		}
		else
		{
			this.gyroUsed = false;
		}
		this.lastOmega = num;
		// Rotation angle over one step, e.g. 1 rad/s times a 0.02 s step gives 0.02 rad.
		float num2 = num * timeFactor;
		float num3 = Mathf.Sin(num2 / 2f);
		float num5 = Mathf.Cos(num2 / 2f);
		deltaRotationVector[0] = num3 * array[0];
		deltaRotationVector[1] = num3 * array[1];
		deltaRotationVector[2] = num3 * array[2];
		deltaRotationVector[3] = num5;
	}

	/// <summary>
	/// Does nothing until accMagOrientation is nonzero, so the gyro matrix is never integrated from
	/// an unseeded start.
	/// </summary>
	public void gyroFunction()
	{
		if (this.accMagOrientation == Vector3.zero)
		{
			if (this.accel == Vector3.zero)
			{
			}
		}
		else
		{
			// On the first seeded call the identity gyro matrix is multiplied by the accel/mag
			// matrix, starting integration from that absolute orientation.
			if (this.initState)
			{
				float[] array = new float[9];
				array = this.getRotationMatrixFromOrientation(this.accMagOrientation);
				Vector3 vector = Vector3.zero;
				SensorFusionAndroid.getOrientation9(array, ref vector);
				this.gyroMatrix = this.matrixMultiplication(this.gyroMatrix, array);
				this.initState = false;
			}
			Vector4 deltaRotationVector = Vector4.zero;
			// The first pass after seeding leaves the delta at zero, which becomes an identity
			// matrix, since no previous time exists yet.
			if (this.timestamp != 0f)
			{
				this.gyro = Input.gyro.rotationRateUnbiased;
				this.getRotationVectorFromGyro(this.gyro, ref deltaRotationVector, Time.fixedDeltaTime);
			}
			DDebug.Log("Gyro set!");
			this.timestamp = Time.time;
			float[] array2 = new float[9];
			SensorFusionAndroid.getRotationMatrixFromVector9(ref array2, deltaRotationVector);
			this.gyroMatrix = this.matrixMultiplication(this.gyroMatrix, array2);
			SensorFusionAndroid.getOrientation9(this.gyroMatrix, ref this.gyroOrientation);
		}
	}

	/// <summary>
	/// Builds a 3x3 row-major matrix from the vector part of a rotation; the scalar part is rebuilt
	/// as sqrt(1 - x² - y² - z²), so the vector length must not exceed 1.
	/// </summary>
	public static void getRotationMatrixFromVector9(ref float[] R, Vector4 rotationVector)
	{
		float num = Mathf.Sqrt(1f - rotationVector[0] * rotationVector[0] - rotationVector[1] * rotationVector[1] - rotationVector[2] * rotationVector[2]);
		float num2 = rotationVector[0];
		float num3 = rotationVector[1];
		float num4 = rotationVector[2];
		float num5 = 2f * num2 * num2;
		float num6 = 2f * num3 * num3;
		float num7 = 2f * num4 * num4;
		float num8 = 2f * num2 * num3;
		float num9 = 2f * num4 * num;
		float num10 = 2f * num2 * num4;
		float num11 = 2f * num3 * num;
		float num12 = 2f * num3 * num4;
		float num13 = 2f * num2 * num;
		R[0] = 1f - num6 - num7;
		R[1] = num8 - num9;
		R[2] = num10 + num11;
		R[3] = num8 + num9;
		R[4] = 1f - num5 - num7;
		R[5] = num12 - num13;
		R[6] = num10 - num11;
		R[7] = num12 + num13;
		R[8] = 1f - num5 - num6;
	}

	/// <summary>
	/// Same as the 3x3 form but fills a 4x4 row-major matrix and needs R of length 16.
	/// </summary>
	public static void getRotationMatrixFromVector16(ref float[] R, Vector3 rotationVector)
	{
		float num = Mathf.Sqrt(1f - rotationVector[0] * rotationVector[0] - rotationVector[1] * rotationVector[1] - rotationVector[2] * rotationVector[2]);
		float num2 = rotationVector[0];
		float num3 = rotationVector[1];
		float num4 = rotationVector[2];
		float num5 = 2f * num2 * num2;
		float num6 = 2f * num3 * num3;
		float num7 = 2f * num4 * num4;
		float num8 = 2f * num2 * num3;
		float num9 = 2f * num4 * num;
		float num10 = 2f * num2 * num4;
		float num11 = 2f * num3 * num;
		float num12 = 2f * num3 * num4;
		float num13 = 2f * num2 * num;
		R[0] = 1f - num6 - num7;
		R[1] = num8 - num9;
		R[2] = num10 + num11;
		R[3] = 0f;
		R[4] = num8 + num9;
		R[5] = 1f - num5 - num7;
		R[6] = num12 - num13;
		R[7] = 0f;
		R[8] = num10 - num11;
		R[9] = num12 + num13;
		R[10] = 1f - num5 - num6;
		R[11] = 0f;
		R[12] = (R[13] = (R[14] = 0f));
		R[15] = 1f;
	}

	/// <summary>
	/// Returns azimuth, pitch and roll from a 3x3 row-major matrix; values is also written in
	/// place.
	/// </summary>
	public static Vector3 getOrientation9(float[] R, ref Vector3 values)
	{
		values[0] = Mathf.Atan2(R[1], R[4]);
		values[1] = Mathf.Asin(-R[7]);
		values[2] = Mathf.Atan2(-R[6], R[8]);
		return values;
	}

	public static Vector3 getOrientation16(float[] R, ref Vector3 values)
	{
		values[0] = Mathf.Atan2(R[1], R[5]);
		values[1] = Mathf.Asin(-R[9]);
		values[2] = Mathf.Atan2(-R[8], R[10]);
		return values;
	}

	/// <summary>
	/// Composes rotations about X by o[1], Y by o[2] and Z by o[0] into a 3x3 row-major matrix.
	/// </summary>
	private float[] getRotationMatrixFromOrientation(Vector3 o)
	{
		float[] array = new float[9];
		float[] array2 = new float[9];
		float[] array3 = new float[9];
		float num5 = Mathf.Sin(o[1]);
		float num4 = Mathf.Cos(o[1]);
		float num3 = Mathf.Sin(o[2]);
		float num2 = Mathf.Cos(o[2]);
		float num = Mathf.Sin(o[0]);
		float num6 = Mathf.Cos(o[0]);
		array[0] = 1f;
		array[1] = 0f;
		array[2] = 0f;
		array[3] = 0f;
		array[4] = num4;
		array[5] = num5;
		array[6] = 0f;
		array[7] = -num5;
		array[8] = num4;
		array2[0] = num2;
		array2[1] = 0f;
		array2[2] = num3;
		array2[3] = 0f;
		array2[4] = 1f;
		array2[5] = 0f;
		array2[6] = -num3;
		array2[7] = 0f;
		array2[8] = num2;
		array3[0] = num6;
		array3[1] = num;
		array3[2] = 0f;
		array3[3] = -num;
		array3[4] = num6;
		array3[5] = 0f;
		array3[6] = 0f;
		array3[7] = 0f;
		array3[8] = 1f;
		float[] a = this.matrixMultiplication(array, array2);
		return this.matrixMultiplication(array3, a);
	}

	/// <summary>
	/// Row-major 3x3 product A*B into a new array; neither input is changed.
	/// </summary>
	private float[] matrixMultiplication(float[] A, float[] B)
	{
		float[] array = new float[9];
		array[0] = A[0] * B[0] + A[1] * B[3] + A[2] * B[6];
		array[1] = A[0] * B[1] + A[1] * B[4] + A[2] * B[7];
		array[2] = A[0] * B[2] + A[1] * B[5] + A[2] * B[8];
		array[3] = A[3] * B[0] + A[4] * B[3] + A[5] * B[6];
		array[4] = A[3] * B[1] + A[4] * B[4] + A[5] * B[7];
		array[5] = A[3] * B[2] + A[4] * B[5] + A[5] * B[8];
		array[6] = A[6] * B[0] + A[7] * B[3] + A[8] * B[6];
		array[7] = A[6] * B[1] + A[7] * B[4] + A[8] * B[7];
		array[8] = A[6] * B[2] + A[7] * B[5] + A[8] * B[8];
		return array;
	}

	/// <summary>
	/// Per axis: 0.98 of the gyro angle plus 0.02 of the accel/mag angle. When one angle is below
	/// -π/2 and the other positive, 2π is added to the negative one first, so that blending -3.1
	/// with 3.1 stays near ±π rather than landing near 0.
	/// </summary>
	private void calculateFusedOrientation()
	{
		float num = 1f - SensorFusionAndroid.FILTER_COEFFICIENT;
		if((double)this.gyroOrientation[0] < -1.5707963705062866 && (double)this.accMagOrientation[0] > 0f)
		{
			this.fusedOrientation[0] = (float)((double)SensorFusionAndroid.FILTER_COEFFICIENT * ((double)this.gyroOrientation[0] + 6.2831855010986328) + (double)num * (double)this.accMagOrientation[0]);
			// Wraps the blend back into range when it exceeds π.
			this.fusedOrientation[0] -= ((!((double)this.fusedOrientation[0] > 3.1415927410125732)) ? 0f : 6.2831855f);
		}
		else if((double)this.accMagOrientation[0] < -1.5707963705062866 && (double)this.gyroOrientation[0] > 0f)
		{
			this.fusedOrientation[0] = (float)((double)SensorFusionAndroid.FILTER_COEFFICIENT * (double)this.gyroOrientation[0] + (double)num * ((double)this.accMagOrientation[0] + 6.2831855010986328));
			this.fusedOrientation[0] -= ((!((double)this.fusedOrientation[0] > 3.1415927410125732)) ? 0f : 6.2831855f);
		}
		else
		{
			this.fusedOrientation[0] = SensorFusionAndroid.FILTER_COEFFICIENT * this.gyroOrientation[0] + num * this.accMagOrientation[0];
		}
		if((double)this.gyroOrientation[1] < -1.5707963705062866 && (double)this.accMagOrientation[1] > 0f)
		{
			this.fusedOrientation[1] = (float)((double)SensorFusionAndroid.FILTER_COEFFICIENT * ((double)this.gyroOrientation[1] + 6.2831855010986328) + (double)num * (double)this.accMagOrientation[1]);
			this.fusedOrientation[1] -= ((!((double)this.fusedOrientation[1] > 3.1415927410125732)) ? 0f : 6.2831855f);
		}
		else if((double)this.accMagOrientation[1] < -1.5707963705062866 && (double)this.gyroOrientation[1] > 0f)
		{
			this.fusedOrientation[1] = (float)((double)SensorFusionAndroid.FILTER_COEFFICIENT * (double)this.gyroOrientation[1] + (double)num * ((double)this.accMagOrientation[1] + 6.2831855010986328));
			this.fusedOrientation[1] -= ((!((double)this.fusedOrientation[1] > 3.1415927410125732)) ? 0f : 6.2831855f);
		}
		else
		{
			this.fusedOrientation[1] = SensorFusionAndroid.FILTER_COEFFICIENT * this.gyroOrientation[1] + num * this.accMagOrientation[1];
		}
		if((double)this.gyroOrientation[2] < -1.5707963705062866 && (double)this.accMagOrientation[2] > 0f)
		{
			this.fusedOrientation[2] = (float)((double)SensorFusionAndroid.FILTER_COEFFICIENT * ((double)this.gyroOrientation[2] + 6.2831855010986328) + (double)num * (double)this.accMagOrientation[2]);
			this.fusedOrientation[2] -= ((!((double)this.fusedOrientation[2] > 3.1415927410125732)) ? 0f : 6.2831855f);
		}
		else if((double)this.accMagOrientation[2] < -1.5707963705062866 && (double)this.gyroOrientation[2] > 0f)
		{
			this.fusedOrientation[2] = (float)((double)SensorFusionAndroid.FILTER_COEFFICIENT * (double)this.gyroOrientation[2] + (double)num * ((double)this.accMagOrientation[2] + 6.2831855010986328));
			this.fusedOrientation[2] -= ((!((double)this.fusedOrientation[2] > 3.1415927410125732)) ? 0f : 6.2831855f);
		}
		else
		{
			this.fusedOrientation[2] = SensorFusionAndroid.FILTER_COEFFICIENT * this.gyroOrientation[2] + num * this.accMagOrientation[2];
		}
		// Feeding the fused result back into the gyro state lets the accel/mag reading correct
		// gyro drift on every step.
		this.gyroMatrix = this.getRotationMatrixFromOrientation(this.fusedOrientation);
		this.gyroOrientation = this.fusedOrientation;
		this.fusedOrientationToGet = this.fusedOrientation;
		// The readout is scaled by 100, e.g. 0.5 rad reads as 50; fusedOrientation itself stays in
		// radians.
		this.fusedOrientationToGet[0] *= 100f;
		this.fusedOrientationToGet[1] *= 100f;
		this.fusedOrientationToGet[2] *= 100f;
	}

	/// <summary>
	/// The first row is east (magnetic × gravity), the second north (gravity × east), the third
	/// normalised gravity. Returns false when the cross product is shorter than 0.1; R may be null
	/// to test only.
	/// </summary>
	public static bool getRotationMatrix(ref float[] R, Vector3 gravity, Vector3 geomagnetic)
	{
		float num = gravity[0];
		float num2 = gravity[1];
		float num3 = gravity[2];
		float num4 = geomagnetic[0];
		float num5 = geomagnetic[1];
		float num6 = geomagnetic[2];
		float num7 = num5 * num3 - num6 * num2;
		float num8 = num6 * num - num4 * num3;
		float num9 = num4 * num2 - num5 * num;
		float num10 = Mathf.Sqrt(num7 * num7 + num8 * num8 + num9 * num9);
		if ((double)num10 < 0.10000000149011612)
		{
			return false;
		}
		float num11 = 1f / num10;
		num7 *= num11;
		num8 *= num11;
		num9 *= num11;
		float num12 = 1f / Mathf.Sqrt(num * num + num2 * num2 + num3 * num3);
		num *= num12;
		num2 *= num12;
		num3 *= num12;
		float num13 = num2 * num9 - num3 * num8;
		float num14 = num3 * num7 - num * num9;
		float num15 = num * num8 - num2 * num7;
		if (R != null)
		{
			R[0] = num7;
			R[1] = num8;
			R[2] = num9;
			R[3] = num13;
			R[4] = num14;
			R[5] = num15;
			R[6] = num;
			R[7] = num2;
			R[8] = num3;
		}
		return true;
	}

	public Vector3 getFusedOrientation()
	{
		return this.fusedOrientationToGet;
	}
}
