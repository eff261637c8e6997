/*
 * Shared avatar definitions: the body parts, which parts can be removed or recolored, color keys,
 * language codes and a per-user model record. UserModeData holds one resource name per part as a
 * string. It also holds the animation, pose, seat, raw user JSON, per-part colors keyed by
 * ColorKeyEnum, blend shape values and the set of hidden parts. The two static sets are built once
 * when the type initializes and serve as lookup tables for membership checks.
 */
using LitJson;
using System;
using System.Collections.Generic;
using static System.Net.Mime.MediaTypeNames;

public class UserData
{
    /// <summary>
    /// Parts in this set may be taken off the avatar; Body, Top, Bottom and Shoe are not in it.
    /// </summary>
    public static readonly HashSet<Part> RemovablePartSet = new HashSet<Part>{
        Part.Beard,Part.Suit,Part.Wing,Part.Mask,Part.Headwear
    };

    /// <summary>
    /// Only these four parts accept color changes.
    /// </summary>
    public static readonly HashSet<Part> ColorablePartSet = new HashSet<Part>{
        Part.Beard,Part.Body,Part.Hairstyle,Part.Eye
    };

    /// <summary>
    /// A struct, so assigning it copies the strings and ints, while the dictionaries, set and
    /// JsonData fields stay shared by reference between copies.
    /// </summary>
    public struct UserModeData
    {
        public string id;
        public int index;
        public string AnimId;
        public string Pose;
        public string Hairstyle;
        public string Top;
        public string Bottom;
        public string Shoe;
        public string Beard;
        public string Suit;
        public string Wing;
        public string Mask;
        public string Eyebrow;
        public string Eyelash;
        public string Headwear;
        public string Seat;
        public JsonData userJson;
        /// <summary>
        /// Per part, a map from color key to a color value kept as a string.
        /// </summary>
        public Dictionary<Part, Dictionary<ColorKeyEnum, string>> AvatarPartColors;
        public Dictionary<string, string> BlendShapesData;
        public JsonData RepelResourceDefaults;
        public HashSet<Part> HidePartSet;
        public int Useid;
        public string FaceDecal;
        public string AnimatorName;
    }
    public enum ChangeColorFun
    {
        Hair, Cloths
    }

    public enum LangType
    {
        LANG_NOMO,
        LANG_EN,
        LANG_CN,
        LANG_TC,
        LANG_IN,
        LANG_AR
    }

    public enum Part
    {
        /// <summary>
        /// None is -1, so every real part has a value from 0 to 15.
        /// </summary>
        None = -1,
        Body = 0,
        Hairstyle = 1,
        Top = 2,
        Bottom = 3,
        Shoe = 4,
        Suit = 5,
        Beard = 6,
        Eye = 7,
        Wing = 8,
        Seat = 9,
        FaceDecal = 10,
        Mouth = 11,
        Mask = 12,
        Eyebrow = 13,
        Eyelash = 14,
        Headwear = 15
    }

    //换颜色
    public enum ColorKeyEnum
    {
        /// <summary>
        /// Values keep the leading underscore, so ToString() yields these exact names.
        /// </summary>
        _BaseColor,
        _HairMaskColor,
        _EyeMaskColor,
        _MouthColor,
        _MouthColorIntensity,
        _MouthSmoothIntensity,
    }

    public struct BindResource
    {
        public List<String> bind_resource_names;
        public string bind_resource_type;
    }
}
