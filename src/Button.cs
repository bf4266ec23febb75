/*
 * Names controller and mouse inputs by index and gives controller inputs matching bit flags, so
 * several held buttons fit in one int mask.
 */
namespace ProjectB
{
    /// <summary>
    /// LAST is 24, one past MouseScrollDown, so it equals the count of real inputs.
    /// </summary>
    public enum Button { ShoulderL, ShoulderR, PadL, PadR, PadU, PadD, StickL, StickR, X, Y, A, B, TriggerL, TriggerR, Back, Start, AnalogL, AnalogR, MouseAnalog, MouseLB, MouseMB, MouseRB, MouseScrollUp, MouseScrollDown, LAST }
    public enum ButtonFlag
    {
        /// <summary>
        /// All bits set, so it matches every flag.
        /// </summary>
        ALL = -1,
        /// <summary>
        /// Each flag is bit (index + 1), leaving bit 0 clear: ShoulderL (0) is 2, AnalogR (17) is 1
        /// &lt;&lt; 18.
        /// </summary>
        ShoulderL = 1 << ((int)Button.ShoulderL + 1),
        ShoulderR = 1 << ((int)Button.ShoulderR + 1),
        PadL = 1 << ((int)Button.PadL + 1),
        PadR = 1 << ((int)Button.PadR + 1),
        PadU = 1 << ((int)Button.PadU + 1),
        PadD = 1 << ((int)Button.PadD + 1),
        StickL = 1 << ((int)Button.StickL + 1),
        StickR = 1 << ((int)Button.StickR + 1),
        X = 1 << ((int)Button.X + 1),
        Y = 1 << ((int)Button.Y + 1),
        A = 1 << ((int)Button.A + 1),
        B = 1 << ((int)Button.B + 1),
        TriggerL = 1 << ((int)Button.TriggerL + 1),
        TriggerR = 1 << ((int)Button.TriggerR + 1),
        Back = 1 << ((int)Button.Back + 1),
        Start = 1 << ((int)Button.Start + 1),
        AnalogL = 1 << ((int)Button.AnalogL + 1),
        AnalogR = 1 << ((int)Button.AnalogR + 1)
    }
}
