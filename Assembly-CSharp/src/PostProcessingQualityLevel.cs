/// <summary>
/// Post-processing quality settings, valued from Disabled at 0 up to High at 3.
/// </summary>
public enum PostProcessingQualityLevel
{
	Disabled,
	Low,
	Medium,
	High
}
