namespace UserInterface.Controls.Beat.Parts
{
	/// <summary>
	/// A zone of a beat control drawn between two edges, each a ratio of one reference radius
	/// (the radius of the shape in the FLA): the beat control sets the ratios from the timing
	/// windows and shows or hides the zone.
	/// </summary>
	public interface IBeatAccuracyRange
	{
		float ReferenceRadius { get; set; }

		float OuterRatio { get; set; }

		float InnerRatio { get; set; }

		bool Visible { get; set; }
	}
}
