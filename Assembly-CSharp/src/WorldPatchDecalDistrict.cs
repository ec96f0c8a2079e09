/*
 * Builds a terrain decal tinted with the colour of the empire that owns the nearest district or
 * point of interest above it in the hierarchy, and uses grey when there is no owner.
 */
using UnityEngine;

public class WorldPatchDecalDistrict : WorldPatchDecal
{
    protected override Mesh CreateDecalMesh(AbstractTerrainPatchRenderer patchRenderer)
    {
        Transform objTransform = transform;

        WorldDistrict wD = null;
        WorldPointOfInterest wPOI = null;
        // Checks this transform first and then each parent, stopping at the first level that holds
        // either component. If one transform holds both, the point-of-interest colour set below
        // wins.
        for (; wD == null && wPOI == null && objTransform != null; wD = objTransform.GetComponent<WorldDistrict>(), wPOI = objTransform.GetComponent<WorldPointOfInterest>(), objTransform = objTransform.parent);

        Color wBorderColor = Color.grey;
        bool visible = false;
        if (wD != null && wD.District != null && wD.District.Empire != null)
        {
            wBorderColor = wD.District.Empire.Color;
            visible = true;
        }
        if (wPOI != null && wPOI.PointOfInterest != null && wPOI.PointOfInterest.Empire != null)
        {
            wBorderColor = wPOI.PointOfInterest.Empire.Color;
            visible = true;
        }

        return patchRenderer.CreateDecalMesh(this.transform, this.PushDistance + this.GetRandomPushDistance(patchRenderer), this.MaximumAngle, this.Tiling, this.Offset, true, wBorderColor);
    }
}
