/*
 * Estimates device orientation by blending two sources: angles from the accelerometer and compass
 * vectors, and angles from integrating the gyroscope rate into a 3×3 row-major rotation matrix.
 * The class is not a MonoBehaviour, so nothing runs until a caller invokes startFusion, which
 * resets the gyro matrix to identity and enables both sensors, and then calls FixedUpdate on each
 * step. Each step rebuilds the accelerometer/compass angles, advances the gyro matrix by one
 * rotation, mixes the two angle sets per axis at 0.98 to 0.02, and writes the blend back as the
 * gyro matrix for the next step. getFusedOrientation returns the blended angles scaled by 100.
 */
using UnityEngine;

public class SensorFusionAndroid
{
	/// <summary>
	/// Zero until the first gyro step after seeding. While it is zero the step rotation stays
	/// identity, so that first pass only records Time.time.
	/// </summary>
	private float timestamp;
	public bool gyroUsed;
	public float lastOmega;
	public Vector3 gyro = Vector3.zero;
	/// <summary>
	/// Row-major 3×3 matrix holding the integrated orientation. startFusion sets it to identity
	/// before gyroFunction's seeding multiply uses it.
	/// </summary>
	public float[] gyroMatrix = new float[9];
	public Vector3 gyroOrientation = Vector3.zero;
	public Vector3 magnet = Vector3.zero;
	public Vector3 accel = Vector3.zero;
	public Vector3 accMagOrientation = Vector3.zero;
	public Vector3 fusedOrientation = Vector3.zero;
	/// <summary>
	/// Copy of fusedOrientation with each angle multiplied by 100, so 0.5 rad becomes 50. This is
	/// the value getFusedOrientation hands out.
	/// </summary>
	public Vector3 fusedOrientationToGet = Vector3.zero;
	public float[] rotationMatrix = new float[9];
	/// <summary>
	/// These statics are shared by every instance. EPSILON is the angular speed in rad/s below
	/// which gyro motion is ignored, and FILTER_COEFFICIENT is the gyro weight in the blend,
	/// leaving 0.02 for accelerometer/compass.
	/// </summary>
	public static float EPSILON = 0.03f;
	public static int TIME_CONSTANT = 30;
	public static float FILTER_COEFFICIENT = 0.98f;
	private bool initState = true;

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
	/// Order matters: the acc/mag angles must exist before gyroFunction can seed from them, and the
	/// blend reads both results.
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
		// When no rotation matrix can be built, accMagOrientation keeps its previous value, which
		// is zero until the first success.
		if (SensorFusionAndroid.getRotationMatrix(ref this.rotationMatrix, this.accel, this.magnet))
		{
			SensorFusionAndroid.getOrientation9(this.rotationMatrix, ref this.accMagOrientation);
		}
	}

	/// <summary>
	/// Turns an angular rate into a rotation stored as (x, y, z, w) for one step of length
	/// timeFactor, and records the speed in lastOmega.
	/// </summary>
	private void getRotationVectorFromGyro(Vector3 gyroValues, ref Vector4 deltaRotationVector, float timeFactor)
	{
		float[] axis = new float[3];
		axis[0] = 0f;
		axis[1] = 0f;
		axis[2] = 0f;
		float angularSpeed = Mathf.Sqrt(gyroValues[0] * gyroValues[0] + gyroValues[1] * gyroValues[1] + gyroValues[2] * gyroValues[2]);
		// At or below 0.03 rad/s the axis stays zero, so the vector part is zero and the step is
		// no rotation. gyroUsed records which case ran.
		if (angularSpeed > SensorFusionAndroid.EPSILON)
		{
			axis[0] = gyroValues[0] / angularSpeed;
			axis[1] = gyroValues[1] / angularSpeed;
			axis[2] = gyroValues[2] / angularSpeed;
			this.gyroUsed = true;
		}
		else
		{
			this.gyroUsed = false;
		}
		this.lastOmega = angularSpeed;
		// Example: a rate of (0, 0, 1) rad/s over 0.02 s gives angle 0.02 and a vector of about
		// (0, 0, 0.01, 0.99995).
		float angle = angularSpeed * timeFactor;
		float sinHalfAngle = Mathf.Sin(angle / 2f);
		float cosHalfAngle = Mathf.Cos(angle / 2f);
		deltaRotationVector[0] = sinHalfAngle * axis[0];
		deltaRotationVector[1] = sinHalfAngle * axis[1];
		deltaRotationVector[2] = sinHalfAngle * axis[2];
		deltaRotationVector[3] = cosHalfAngle;
	}

	/// <summary>
	/// Does nothing while accMagOrientation is zero, that is, until a first successful acc/mag
	/// reading. After that it seeds once and integrates on every call.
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
			if (this.initState)
			{
				float[] accMagMatrix = this.getRotationMatrixFromOrientation(this.accMagOrientation);
				Vector3 seedOrientation = Vector3.zero;
				SensorFusionAndroid.getOrientation9(accMagMatrix, ref seedOrientation);
				// With gyroMatrix at identity from startFusion, this product equals the acc/mag
				// matrix, so integration starts from the absolute orientation. initState stops the
				// seeding from repeating.
				this.gyroMatrix = this.matrixMultiplication(this.gyroMatrix, accMagMatrix);
				this.initState = false;
			}
			Vector4 deltaRotationVector = Vector4.zero;
			// The time factor is Time.fixedDeltaTime, not the gap since timestamp; timestamp only
			// marks that a previous step ran.
			if (this.timestamp != 0f)
			{
				this.gyro = Input.gyro.rotationRateUnbiased;
				this.getRotationVectorFromGyro(this.gyro, ref deltaRotationVector, Time.fixedDeltaTime);
			}
			DDebug.Log("Gyro set!");
			this.timestamp = Time.time;
			float[] deltaRotationMatrix = new float[9];
			// A zero vector yields the identity matrix here (w = 1), so a skipped or idle step
			// leaves gyroMatrix unchanged.
			SensorFusionAndroid.getRotationMatrixFromVector9(ref deltaRotationMatrix, deltaRotationVector);
			this.gyroMatrix = this.matrixMultiplication(this.gyroMatrix, deltaRotationMatrix);
			SensorFusionAndroid.getOrientation9(this.gyroMatrix, ref this.gyroOrientation);
		}
	}

	/// <summary>
	/// Converts a rotation vector into a row-major 3×3 matrix. w is recomputed as sqrt(1 − x² − y²
	/// − z²), so the fourth component passed in is ignored and the vector part must have length at
	/// most 1.
	/// </summary>
	public static void getRotationMatrixFromVector9(ref float[] R, Vector4 rotationVector)
	{
		float w = Mathf.Sqrt(1f - rotationVector[0] * rotationVector[0] - rotationVector[1] * rotationVector[1] - rotationVector[2] * rotationVector[2]);
		float x = rotationVector[0];
		float y = rotationVector[1];
		float z = rotationVector[2];
		float xx2 = 2f * x * x;
		float yy2 = 2f * y * y;
		float zz2 = 2f * z * z;
		float xy2 = 2f * x * y;
		float zw2 = 2f * z * w;
		float xz2 = 2f * x * z;
		float yw2 = 2f * y * w;
		float yz2 = 2f * y * z;
		float xw2 = 2f * x * w;
		R[0] = 1f - yy2 - zz2;
		R[1] = xy2 - zw2;
		R[2] = xz2 + yw2;
		R[3] = xy2 + zw2;
		R[4] = 1f - xx2 - zz2;
		R[5] = yz2 - xw2;
		R[6] = xz2 - yw2;
		R[7] = yz2 + xw2;
		R[8] = 1f - xx2 - yy2;
	}

	/// <summary>
	/// Does the same conversion into a 4×4 row-major matrix with zero translation and R[15] = 1, so
	/// R needs at least 16 elements.
	/// </summary>
	public static void getRotationMatrixFromVector16(ref float[] R, Vector3 rotationVector)
	{
		float w = Mathf.Sqrt(1f - rotationVector[0] * rotationVector[0] - rotationVector[1] * rotationVector[1] - rotationVector[2] * rotationVector[2]);
		float x = rotationVector[0];
		float y = rotationVector[1];
		float z = rotationVector[2];
		float xx2 = 2f * x * x;
		float yy2 = 2f * y * y;
		float zz2 = 2f * z * z;
		float xy2 = 2f * x * y;
		float zw2 = 2f * z * w;
		float xz2 = 2f * x * z;
		float yw2 = 2f * y * w;
		float yz2 = 2f * y * z;
		float xw2 = 2f * x * w;
		R[0] = 1f - yy2 - zz2;
		R[1] = xy2 - zw2;
		R[2] = xz2 + yw2;
		R[3] = 0f;
		R[4] = xy2 + zw2;
		R[5] = 1f - xx2 - zz2;
		R[6] = yz2 - xw2;
		R[7] = 0f;
		R[8] = xz2 - yw2;
		R[9] = yz2 + xw2;
		R[10] = 1f - xx2 - yy2;
		R[11] = 0f;
		R[12] = (R[13] = (R[14] = 0f));
		R[15] = 1f;
	}

	/// <summary>
	/// Reads three angles from a 3×3 rotation: index 0 from R[1] and R[4] in −π..π, index 1 as
	/// asin(−R[7]) in −π/2..π/2, and index 2 from R[6] and R[8]. The identity gives (0, 0, 0), and
	/// the result is both written to values and returned.
	/// </summary>
	public static Vector3 getOrientation9(float[] R, ref Vector3 values)
	{
		values[0] = Mathf.Atan2(R[1], R[4]);
		values[1] = Mathf.Asin(-R[7]);
		values[2] = Mathf.Atan2(-R[6], R[8]);
		return values;
	}

	/// <summary>
	/// Reads the same three angles from the matching cells of a 4×4 layout.
	/// </summary>
	public static Vector3 getOrientation16(float[] R, ref Vector3 values)
	{
		values[0] = Mathf.Atan2(R[1], R[5]);
		values[1] = Mathf.Asin(-R[9]);
		values[2] = Mathf.Atan2(-R[8], R[10]);
		return values;
	}

	/// <summary>
	/// Builds a matrix from angles in which o[0] turns about Z, o[1] about X and o[2] about Y, and
	/// returns Z × (X × Y); zero angles give identity.
	/// </summary>
	private float[] getRotationMatrixFromOrientation(Vector3 o)
	{
		float[] xRotation = new float[9];
		float[] yRotation = new float[9];
		float[] zRotation = new float[9];
		float sinX = Mathf.Sin(o[1]);
		float cosX = Mathf.Cos(o[1]);
		float sinY = Mathf.Sin(o[2]);
		float cosY = Mathf.Cos(o[2]);
		float sinZ = Mathf.Sin(o[0]);
		float cosZ = Mathf.Cos(o[0]);
		xRotation[0] = 1f;
		xRotation[1] = 0f;
		xRotation[2] = 0f;
		xRotation[3] = 0f;
		xRotation[4] = cosX;
		xRotation[5] = sinX;
		xRotation[6] = 0f;
		xRotation[7] = -sinX;
		xRotation[8] = cosX;
		yRotation[0] = cosY;
		yRotation[1] = 0f;
		yRotation[2] = sinY;
		yRotation[3] = 0f;
		yRotation[4] = 1f;
		yRotation[5] = 0f;
		yRotation[6] = -sinY;
		yRotation[7] = 0f;
		yRotation[8] = cosY;
		zRotation[0] = cosZ;
		zRotation[1] = sinZ;
		zRotation[2] = 0f;
		zRotation[3] = -sinZ;
		zRotation[4] = cosZ;
		zRotation[5] = 0f;
		zRotation[6] = 0f;
		zRotation[7] = 0f;
		zRotation[8] = 1f;
		float[] xyRotation = this.matrixMultiplication(xRotation, yRotation);
		return this.matrixMultiplication(zRotation, xyRotation);
	}

	/// <summary>
	/// Computes the row-major 3×3 product A × B into a new array. Neither input is modified, so a
	/// caller may pass a field and assign the result back to it.
	/// </summary>
	private float[] matrixMultiplication(float[] A, float[] B)
	{
		float[] product = new float[9];
		product[0] = A[0] * B[0] + A[1] * B[3] + A[2] * B[6];
		product[1] = A[0] * B[1] + A[1] * B[4] + A[2] * B[7];
		product[2] = A[0] * B[2] + A[1] * B[5] + A[2] * B[8];
		product[3] = A[3] * B[0] + A[4] * B[3] + A[5] * B[6];
		product[4] = A[3] * B[1] + A[4] * B[4] + A[5] * B[7];
		product[5] = A[3] * B[2] + A[4] * B[5] + A[5] * B[8];
		product[6] = A[6] * B[0] + A[7] * B[3] + A[8] * B[6];
		product[7] = A[6] * B[1] + A[7] * B[4] + A[8] * B[7];
		product[8] = A[6] * B[2] + A[7] * B[5] + A[8] * B[8];
		return product;
	}

	/// <summary>
	/// Blends each axis as 0.98 × gyro + 0.02 × acc/mag. When one angle is below −π/2 and the other
	/// is positive, the negative one gets 2π added first so both sit on the same side of the ±π
	/// seam, and a result above π is brought back by subtracting 2π.
	/// </summary>
	private void calculateFusedOrientation()
	{
		float accMagCoefficient = 1f - SensorFusionAndroid.FILTER_COEFFICIENT;
		if((double)this.gyroOrientation[0] < -1.5707963705062866 && (double)this.accMagOrientation[0] > 0f)
		{
			// Example: gyro −3.1 and acc/mag 3.1 give 0.98 × 3.1832 + 0.02 × 3.1 ≈ 3.1815, which
			// exceeds π and becomes ≈ −3.1017; a straight blend would give −2.976.
			this.fusedOrientation[0] = (float)((double)SensorFusionAndroid.FILTER_COEFFICIENT * ((double)this.gyroOrientation[0] + 6.2831855010986328) + (double)accMagCoefficient * (double)this.accMagOrientation[0]);
			this.fusedOrientation[0] -= ((!((double)this.fusedOrientation[0] > 3.1415927410125732)) ? 0f : 6.2831855f);
		}
		else if((double)this.accMagOrientation[0] < -1.5707963705062866 && (double)this.gyroOrientation[0] > 0f)
		{
			this.fusedOrientation[0] = (float)((double)SensorFusionAndroid.FILTER_COEFFICIENT * (double)this.gyroOrientation[0] + (double)accMagCoefficient * ((double)this.accMagOrientation[0] + 6.2831855010986328));
			this.fusedOrientation[0] -= ((!((double)this.fusedOrientation[0] > 3.1415927410125732)) ? 0f : 6.2831855f);
		}
		else
		{
			this.fusedOrientation[0] = SensorFusionAndroid.FILTER_COEFFICIENT * this.gyroOrientation[0] + accMagCoefficient * this.accMagOrientation[0];
		}
		if((double)this.gyroOrientation[1] < -1.5707963705062866 && (double)this.accMagOrientation[1] > 0f)
		{
			this.fusedOrientation[1] = (float)((double)SensorFusionAndroid.FILTER_COEFFICIENT * ((double)this.gyroOrientation[1] + 6.2831855010986328) + (double)accMagCoefficient * (double)this.accMagOrientation[1]);
			this.fusedOrientation[1] -= ((!((double)this.fusedOrientation[1] > 3.1415927410125732)) ? 0f : 6.2831855f);
		}
		else if((double)this.accMagOrientation[1] < -1.5707963705062866 && (double)this.gyroOrientation[1] > 0f)
		{
			this.fusedOrientation[1] = (float)((double)SensorFusionAndroid.FILTER_COEFFICIENT * (double)this.gyroOrientation[1] + (double)accMagCoefficient * ((double)this.accMagOrientation[1] + 6.2831855010986328));
			this.fusedOrientation[1] -= ((!((double)this.fusedOrientation[1] > 3.1415927410125732)) ? 0f : 6.2831855f);
		}
		else
		{
			this.fusedOrientation[1] = SensorFusionAndroid.FILTER_COEFFICIENT * this.gyroOrientation[1] + accMagCoefficient * this.accMagOrientation[1];
		}
		if((double)this.gyroOrientation[2] < -1.5707963705062866 && (double)this.accMagOrientation[2] > 0f)
		{
			this.fusedOrientation[2] = (float)((double)SensorFusionAndroid.FILTER_COEFFICIENT * ((double)this.gyroOrientation[2] + 6.2831855010986328) + (double)accMagCoefficient * (double)this.accMagOrientation[2]);
			this.fusedOrientation[2] -= ((!((double)this.fusedOrientation[2] > 3.1415927410125732)) ? 0f : 6.2831855f);
		}
		else if((double)this.accMagOrientation[2] < -1.5707963705062866 && (double)this.gyroOrientation[2] > 0f)
		{
			this.fusedOrientation[2] = (float)((double)SensorFusionAndroid.FILTER_COEFFICIENT * (double)this.gyroOrientation[2] + (double)accMagCoefficient * ((double)this.accMagOrientation[2] + 6.2831855010986328));
			this.fusedOrientation[2] -= ((!((double)this.fusedOrientation[2] > 3.1415927410125732)) ? 0f : 6.2831855f);
		}
		else
		{
			this.fusedOrientation[2] = SensorFusionAndroid.FILTER_COEFFICIENT * this.gyroOrientation[2] + accMagCoefficient * this.accMagOrientation[2];
		}
		// Replacing the gyro matrix with the blended orientation makes the next gyro step
		// integrate from the fused estimate instead of from gyro alone.
		this.gyroMatrix = this.getRotationMatrixFromOrientation(this.fusedOrientation);
		this.gyroOrientation = this.fusedOrientation;
		// Vector3 is a struct, so this copy can be scaled without changing fusedOrientation.
		this.fusedOrientationToGet = this.fusedOrientation;
		this.fusedOrientationToGet[0] *= 100f;
		this.fusedOrientationToGet[1] *= 100f;
		this.fusedOrientationToGet[2] *= 100f;
	}

	/// <summary>
	/// Builds a row-major rotation from a gravity vector and a magnetic vector. Row 0 is east =
	/// magnetic × gravity, normalised; row 1 is north = gravity × east; row 2 is gravity,
	/// normalised.
	/// </summary>
	public static bool getRotationMatrix(ref float[] R, Vector3 gravity, Vector3 geomagnetic)
	{
		float gravityX = gravity[0];
		float gravityY = gravity[1];
		float gravityZ = gravity[2];
		float magneticX = geomagnetic[0];
		float magneticY = geomagnetic[1];
		float magneticZ = geomagnetic[2];
		float eastX = magneticY * gravityZ - magneticZ * gravityY;
		float eastY = magneticZ * gravityX - magneticX * gravityZ;
		float eastZ = magneticX * gravityY - magneticY * gravityX;
		float eastLength = Mathf.Sqrt(eastX * eastX + eastY * eastY + eastZ * eastZ);
		// Returns false without touching R when east is shorter than 0.1, as when the two vectors
		// are near parallel or either is near zero. This also catches zero gravity before its
		// length is divided into.
		if ((double)eastLength < 0.10000000149011612)
		{
			return false;
		}
		float inverseEastLength = 1f / eastLength;
		eastX *= inverseEastLength;
		eastY *= inverseEastLength;
		eastZ *= inverseEastLength;
		float inverseGravityLength = 1f / Mathf.Sqrt(gravityX * gravityX + gravityY * gravityY + gravityZ * gravityZ);
		gravityX *= inverseGravityLength;
		gravityY *= inverseGravityLength;
		gravityZ *= inverseGravityLength;
		float northX = gravityY * eastZ - gravityZ * eastY;
		float northY = gravityZ * eastX - gravityX * eastZ;
		float northZ = gravityX * eastY - gravityY * eastX;
		// With a null R the method only reports whether a rotation could be built.
		if (R != null)
		{
			R[0] = eastX;
			R[1] = eastY;
			R[2] = eastZ;
			R[3] = northX;
			R[4] = northY;
			R[5] = northZ;
			R[6] = gravityX;
			R[7] = gravityY;
			R[8] = gravityZ;
		}
		return true;
	}

	public Vector3 getFusedOrientation()
	{
		return this.fusedOrientationToGet;
	}
}
