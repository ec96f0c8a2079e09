using System;
using Cyrotor.Unity.View;

/// <summary>
/// The cursor of a selected city: it holds the city and the district that opened it (the world screen shows them
/// in the city meta panel) and brings the city into view. It is opened with the city alone, or with the cursor
/// target, the district (or its world district) and the city.
/// </summary>
public class DistrictWorldCursor : WorldCursor
{
	public City City { get; private set; }

	public District District { get; private set; }

	protected override void OnCursorActivate(bool activate, params object[] parameters)
	{
		base.OnCursorActivate(activate, parameters);
		this.City = null;
		this.District = null;
		if (!activate)
		{
			return;
		}

		parameters = parameters ?? new object[0];
		this.City = Array.Find(parameters, parameter => parameter is City) as City;
		this.District = Array.Find(parameters, parameter => parameter is District) as District;
		WorldDistrict worldDistrict = Array.Find(parameters, parameter => parameter is WorldDistrict) as WorldDistrict;
		if (this.District == null && worldDistrict != null)
		{
			this.District = worldDistrict.District;
		}

		if (this.City == null && this.District != null)
		{
			this.City = this.District.City;
		}

		if (this.City == null)
		{
			base.Back();
			return;
		}

		base.Focus(this.City, false);
	}
}
