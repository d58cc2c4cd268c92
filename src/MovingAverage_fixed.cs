/// <summary>
/// The sum of the last windowLength samples divided by a fixed divisor; unfilled slots count as 0.
/// </summary>
public class MovingAverage_fixed {
	readonly float[] samples;
	readonly int divisor;
	int next;

	public MovingAverage_fixed( int windowLength, int divisor ) {
		samples = new float[windowLength];
		this.divisor = divisor;
	}

	public MovingAverage_fixed Clone() {
		var copy = new MovingAverage_fixed( samples.Length, divisor );
		samples.CopyTo( copy.samples, 0 );
		copy.next = next;
		return copy;
	}

	public void Next( float value ) {
		samples[next] = value;
		next = ( next + 1 ) % samples.Length;
	}

	/// <summary> Fills the whole window with value. </summary>
	public void Set( float value ) {
		for( int i = 0; i < samples.Length; i++ ) samples[i] = value;
	}

	public float Get() {
		float sum = 0;
		foreach( var s in samples ) sum += s;
		return sum / divisor;
	}
}
