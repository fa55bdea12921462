/*
 * A fixed palette of named UI colors that any code can read without an instance. Each entry is
 * written as 0–255 Color32 channels and stored as a Color whose channels run from 0 to 1, so
 * tweening and image code can use the values directly.
 */
using UnityEngine;
public static class UIColorBank
{
    /// <summary>
    /// The Color32 converts implicitly to Color by dividing each channel by 255. For example, 248
    /// becomes about 0.973 and 197 becomes about 0.773. The fields are static readonly rather than
    /// const because Color is a struct, so each value is built once when the class is first used.
    /// </summary>
    public static readonly Color redLight = new Color32(248, 197, 203, 255);
    public static readonly Color pinkLight = new Color32(255, 224, 238, 255);
    public static readonly Color pinkDark = new Color32(225, 198, 212, 255);
    public static readonly Color purpleLight = new Color32(220, 209, 240, 255);
    public static readonly Color blueLight = new Color32(196, 238, 249, 255);
    public static readonly Color greenLight = new Color32(233, 248, 221, 255);
    public static readonly Color greenDark = new Color32(217, 239, 203, 255);
    public static readonly Color yellowLight = new Color32(255, 238, 190, 255);
    public static readonly Color yellowDark = new Color32(254, 228, 157, 255);
    public static readonly Color brownLight = new Color32(245, 216, 184, 255);
    public static readonly Color brownMedium = new Color32(239, 203, 173, 255);
    public static readonly Color brownDark = new Color32(208, 172, 148, 255);
    public static readonly Color blackLight = new Color32(103, 117, 130, 255);
    public static readonly Color blackMedium = new Color32(70, 78, 91, 255);
    public static readonly Color blackDark = new Color32(35, 46, 52, 255);
    /// <summary>
    /// The only entry here with alpha below 255. Alpha 122 becomes about 0.478, a half-transparent
    /// black that lets content behind it show through.
    /// </summary>
    public static readonly Color blackDarkTransparent = new Color32(0, 0, 0, 122);
    public static readonly Color whiteLight = new Color32(255, 255, 255, 255);
    public static readonly Color whiteMedium = new Color32(210, 218, 225, 255);
    public static readonly Color whiteDark = new Color32(124, 143, 158, 255);
    public static readonly Color redMedium = new Color32(248, 79, 94, 255);
    public static readonly Color redDark = new Color32(210, 32, 60, 255);
    public static readonly Color playShareRedMedium = new Color32(235, 59, 73, 255);
    public static readonly Color playShareRedDark = new Color32(180, 0, 44, 255);
    public static readonly Color pinkMedium = new Color32(229, 49, 150, 255);
    public static readonly Color purpleMedium = new Color32(133, 73, 186, 255);
    public static readonly Color purpleDark = new Color32(74, 41, 127, 255);
    public static readonly Color playSharePurpleDark = new Color32(23, 4, 65, 255);
    public static readonly Color blueMedium = new Color32(50, 190, 229, 255);
    /// <summary>
    /// Differs from blueMedium in every channel (0, 173, 239 against 50, 190, 229), so swapping the
    /// two changes the displayed shade.
    /// </summary>
    public static readonly Color editorBlueMedium = new Color32(0, 173, 239, 255);
    public static readonly Color blueDark = new Color32(10, 39, 62, 255);
    public static readonly Color greenMedium = new Color32(74, 183, 85, 255);
    public static readonly Color playShareGreenMedium = new Color32(152, 213, 93, 255);
    public static readonly Color playShareGreenDark = new Color32(98, 177, 56, 255);
    public static readonly Color yellowMedium = new Color32(238, 185, 45, 255);
    public static readonly Color orangeLight = new Color32(252,187,93, 255);
    public static readonly Color orangeMedium = new Color32(244, 124, 43, 255);
    public static readonly Color orangeDark = new Color32(200, 114, 56, 255);
}
