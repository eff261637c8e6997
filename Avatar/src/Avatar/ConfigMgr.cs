/*
 * Keeps configuration tables in static collections shared across the process: seat strings by
 * integer key, lists of expression and microphone names, string-to-string, string-to-float and
 * string-to-list mappings, and KTV PCM entries. Each collection is exposed through a getter-only
 * property.
 */
using System.Collections.Generic;


namespace Avatar
{
    public static partial class ConfigMgr
    {
        /// <summary>
        /// Static fields start as null, so each matching property returns null until the field is
        /// assigned.
        /// </summary>
        private static Dictionary<int, string> _seatCfgDic;
        private static List<string> _leftEyeClosedExpression;
        private static List<string> _rightEyeClosedExpression;
        private static Dictionary<string, string> _anim2Expression;
        private static Dictionary<string, float> _expression2BlinkValue;
        private static Dictionary<string, List<string>> _prop2PoseDic;
        private static Dictionary<string, string> _pose2SeatDic;
        private static List<string> _handledMicrophoneList;
        private static List<string> _standingMicrophoneList;
        private static List<string> _ktvPcmData;
        /// <summary>
        /// Each getter returns the stored collection itself, not a copy, so callers can still add,
        /// remove or change entries even though the property has no setter.
        /// </summary>
        public static Dictionary<int, string> SeatCfgDic => _seatCfgDic;
        public static List<string> LeftEyeClosedExpression => _leftEyeClosedExpression;
        public static List<string> RightEyeClosedExpression => _rightEyeClosedExpression;
        public static Dictionary<string, string> Anim2Expression => _anim2Expression;
        public static Dictionary<string, float> Expression2BlinkValue => _expression2BlinkValue;
        public static Dictionary<string, List<string>> Prop2PoseDic => _prop2PoseDic;
        public static Dictionary<string, string> Pose2SeatDic => _pose2SeatDic;
        public static List<string> HandledMicrophoneList => _handledMicrophoneList;
        public static List<string> StandingMicrophoneList => _standingMicrophoneList;
        public static List<string> KtvPcmDataList => _ktvPcmData;

    }
}
