/*
 * Company settings that take everything from the GA16 settings except clamps. Shared vertical
 * clamps are turned off, and four clamp codes become "Simple". The two bottom-stop codes are left
 * to the base class.
 */
namespace Brimeto.faCADes_lib
{
  public class SoltenorStandard502B_GA20CompanySettings : SoltenorStandard502B_GA16CompanySettings
  {
    public override bool SupportsSharedVerticallyClamps => false;

    public override string ClampCode_Single_Stop_Top => "Simple";

    public override string ClampCode_Single_Middle => "Simple";

    public override string ClampCode_Shared_Stop_Top => "Simple";

    public override string ClampCode_Shared_Middle => "Simple";

    /// <summary>
    /// Every clamp block, single or shared, stop or middle, maps to the same block name.
    /// </summary>
    public override string ClampBlock_Single_Stop_Top => "LVL_CLIP INICIO";
    public override string ClampBlock_Single_Stop_Bottom => "LVL_CLIP INICIO";
    public override string ClampBlock_Single_Middle => "LVL_CLIP INICIO";
    public override string ClampBlock_Shared_Stop_Top => "LVL_CLIP INICIO";
    public override string ClampBlock_Shared_Stop_Bottom => "LVL_CLIP INICIO";
    public override string ClampBlock_Shared_Middle => "LVL_CLIP INICIO";
  }
}
