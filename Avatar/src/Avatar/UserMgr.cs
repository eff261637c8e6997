/*
 * Turns server JSON into avatar records and announces each one that needs an avatar built.
 * SetUserData picks a branch. A defaults array refills UserModeDic, and CreateModel then emits one
 * "create_avatar" event per stored record. A single user payload goes to SetCurUserData, which
 * stores it as CurModeData and emits one event. On both paths each record is first mapped from
 * JSON and then passed through AnalysisUserData, which fills part names, colour maps and
 * blend-shape values. AvatarToCreateCount is set to the number of events about to be emitted.
 */
using System.Collections.Generic;
using Framework;
using LitJson;
using UnityEngine;
using static UserData;

namespace Avatar
{
    /// <summary>
    /// Holds the local user's record and a table of default avatar records keyed by string id.
    /// </summary>
    public class UserMgr : Singleton<UserMgr>
    {
        /// <summary>
        /// 本人数据
        /// </summary>
        public UserData.UserModeData CurModeData;

        /// <summary>
        /// On the defaults path the keys are array positions as strings, and the table is cleared
        /// on each defaults payload.
        /// </summary>
        public Dictionary<string, UserData.UserModeData> UserModeDic = new Dictionary<string, UserData.UserModeData>();

        /// <summary>
        /// Set to 1 on the local-user path and to the dictionary size on the defaults path; nothing
        /// in this class decrements it.
        /// </summary>
        public int AvatarToCreateCount = 0;

        /// <summary>
        /// "dummy_defaults" replaces every stored avatar, keyed by array position, and creates them
        /// all; "user_dummy_info" sets only the local user.
        /// </summary>
        public void SetUserData(JsonData jsonData)
        {
            // The defaults key is checked first, so a payload with both keys takes only this
            // branch and leaves CurModeData unchanged.
            if (jsonData.Keys.Contains("dummy_defaults")) //默认
            {
                // An empty array leaves UserModeDic empty, so CreateModel sets the count to 0 and
                // emits nothing.
                var defaultsJson = jsonData["dummy_defaults"].ToJson();
                // Cleared before filling so entries from an earlier, longer list do not remain.
                UserModeDic.Clear();
                JsonData jsonArray = JsonMapper.ToObject(defaultsJson);

                for (var i = 0; i < jsonArray.Count; i++)
                {
                    // Each element is read twice: the mapper fills matching fields, then
                    // AnalysisUserData reads the raw keys and overwrites or adds values.
                    var userModeData = JsonMapper.ToObject<UserModeData>(jsonArray[i].ToJson());

                    // The id is the array position as a string, so the same user can get a
                    // different key after the server reorders the list.
                    userModeData.id = i.ToString();

                    userModeData.userJson = jsonArray[i];
                    userModeData = AnalysisUserData(jsonArray[i], userModeData);

                    // Uses the same string as the id, and positions are unique, so each array
                    // element gets its own entry.
                    SetUserData(i.ToString(), userModeData);
                }

                // Runs only after the whole array is parsed, so every listener sees a complete
                // dictionary.
                CreateModel();
            }
            else if (jsonData.Keys.Contains("user_dummy_info"))
            {
                // A payload with neither key is ignored.
                SetCurUserData(jsonData);
            }
        }

        public void SetCurUserData(JsonData jsonData)
        {
            // Only one avatar, the local user's, is waiting to be created on this path.
            AvatarToCreateCount = 1;
            var userinfo = jsonData["user_dummy_info"].ToJson();
            JsonData userJson = JsonMapper.ToObject(userinfo);
            // The same text is parsed twice: once as a JsonData tree for AnalysisUserData and once
            // mapped into the record's fields.
            var userModeData = JsonMapper.ToObject<UserModeData>(userinfo);
            userModeData.userJson = userJson;
            // AvatarMgr.CreateAvatar copies this into the avatar's Index. The defaults path does
            // not set index here.
            userModeData.index = 0;
            userModeData = AnalysisUserData(userJson, userModeData);

            // Stored as the current user before the event fires, so listeners already see it.
            SetRoleMode(userModeData);
            Singleton<EventMgr>.Instance.Emit("create_avatar", userModeData);
        }

        public void SetRoleMode(UserData.UserModeData data)
        {
            CurModeData = data;
        }

        public void CreateModel()
        {
            // Set before emitting, so listeners can count down as each avatar finishes.
            AvatarToCreateCount = UserModeDic.Count;
            // Dictionary enumeration order is not specified, so events may not follow array order.
            foreach (KeyValuePair<string, UserData.UserModeData> item in UserModeDic)
            {
                Singleton<EventMgr>.Instance.Emit("create_avatar", item.Value);
            }
        }

        public void SetUserData(string userid, UserData.UserModeData data)
        {
            // The indexer adds or replaces, so an existing id is overwritten without error.
            UserModeDic[userid] = data;
        }
        public UserData.UserModeData GetUserData(string userid)
        {
            if (UserModeDic.ContainsKey(userid))
            {
                return UserModeDic[userid];
            }

            // Returns the default value for a missing id, so callers have to check for it.
            return default;
        }
        
        /// <summary>
        /// Missing clothing keys fall back to named empty parts. Colours are kept only when their
        /// key is present with at least one entry, and only the first entry is used.
        /// </summary>
        public UserData.UserModeData AnalysisUserData(JsonData jsondata, UserData.UserModeData userdata)
        {
            // A part with no colour data gets no entry at all, not an empty map.
            var partsMap = new Dictionary<UserData.Part, Dictionary<ColorKeyEnum, string>>();

            if (jsondata.Keys.Contains("hairstyle"))
            {
                userdata.Hairstyle = jsondata["hairstyle"].ToString();
                // Hair colour is read only when a hairstyle is present. Its first entry is split
                // into colour keys by ParseComposedColor.
                if (jsondata.Keys.Contains("hair_color_values") && jsondata["hair_color_values"].Count > 0)
                {
                    partsMap[UserData.Part.Hairstyle] =
                        AvatarParts.ParseComposedColor(jsondata["hair_color_values"][0].ToString());
                }
            }

            if (jsondata.Keys.Contains("suit"))
            {
                userdata.Suit = jsondata["suit"].ToString();
                // Repel defaults are read only alongside a suit. Otherwise the field keeps
                // whatever the mapper gave it.
                if (jsondata.Keys.Contains("repel_resource_defaults"))
                {
                    userdata.RepelResourceDefaults = jsondata["repel_resource_defaults"];
                }
            }

            // Unlike hairstyle, suit and beard, these fields are always written. A missing key
            // gives a named fallback instead of keeping the mapped value. Eyelash and eyebrow fall
            // back to a numbered style rather than an empty part.
            userdata.Top = jsondata.Keys.Contains("top") ? jsondata["top"].ToString() : "n_top_empty";
            userdata.Bottom = jsondata.Keys.Contains("bottom") ? jsondata["bottom"].ToString() : "n_bottom_empty";
            userdata.Shoe = jsondata.Keys.Contains("shoe") ? jsondata["shoe"].ToString() : "n_shoe_empty";
            userdata.Mask = jsondata.Keys.Contains("mask") ? jsondata["mask"].ToString() : "n_mask_empty";
            userdata.Headwear = jsondata.Keys.Contains("headwear") ? jsondata["headwear"].ToString() : "n_headwear_empty";
            userdata.Eyelash = jsondata.Keys.Contains("eyelash") ? jsondata["eyelash"].ToString() : "n_eyelash_1_00";
            userdata.Eyebrow = jsondata.Keys.Contains("eyebrow") ? jsondata["eyebrow"].ToString() : "n_eyebrow_1_00";
            userdata.Wing = jsondata.Keys.Contains("wing") ? jsondata["wing"].ToString() : "n_wing_empty";
            if (jsondata.Keys.Contains("body"))
            {
                // Skin colour is read only when "body" is also present.
                if (jsondata.Keys.Contains("skin_color_values") && jsondata["skin_color_values"].Count > 0)
                {
                    partsMap[UserData.Part.Body] = new Dictionary<ColorKeyEnum, string>
                    {
                        {UserData.ColorKeyEnum._BaseColor, jsondata["skin_color_values"][0].ToString()}
                    };
                }
            }

            if (jsondata.Keys.Contains("beard"))
            {
                userdata.Beard = jsondata["beard"].ToString();
                if (jsondata.Keys.Contains("beard_color_values") && jsondata["beard_color_values"].Count > 0)
                {
                    // The beard colour is stored under the hair-mask key, not the base-colour key
                    // used for skin and eyes.
                    partsMap[UserData.Part.Beard] = new Dictionary<ColorKeyEnum, string>
                    {
                        {UserData.ColorKeyEnum._HairMaskColor, jsondata["beard_color_values"][0].ToString() }
                    };
                }
            }

            if (jsondata.Keys.Contains("eye_color_values") && jsondata["eye_color_values"].Count > 0)
            {
                partsMap[UserData.Part.Eye] = new Dictionary<UserData.ColorKeyEnum, string>
                    {
                        {UserData.ColorKeyEnum._BaseColor, jsondata["eye_color_values"][0].ToString()}
                    };
            }

            if (jsondata.Keys.Contains("mouth_color_values") && jsondata["mouth_color_values"].Count > 0)
            {
                // The mouth entry is itself a JSON string carrying three fields; a missing field
                // makes the indexer throw.
                string mouth =(string) jsondata["mouth_color_values"][0];
                
                JsonData mouthColorJson =  JsonMapper.ToObject(mouth);
                partsMap[UserData.Part.Mouth] = new Dictionary<ColorKeyEnum, string>
                {
                    { UserData.ColorKeyEnum._MouthColor, mouthColorJson["mouthColor"].ToString()},
                    { UserData.ColorKeyEnum._MouthColorIntensity, mouthColorJson["mouthColorIntensity"].ToString()},
                    { UserData.ColorKeyEnum._MouthSmoothIntensity,  mouthColorJson["mouthSmoothIntensity"].ToString()}
                };
            }
            
            // Seat, face decal and pose are written only when present; otherwise the mapped values
            // stay.
            if (jsondata.Keys.Contains("seat"))
            {
                userdata.Seat = jsondata["seat"].ToString();
            }

            // Only the face keys present in the JSON are added, so an absent key is missing from
            // the dictionary rather than holding a default.
            var blendShapesData = new Dictionary<string, string>();

            if (jsondata.Keys.Contains("eye_type"))
            {
                blendShapesData["eye_type"] = jsondata["eye_type"].ToString();
            }

            if (jsondata.Keys.Contains("mouth_type"))
            {
                blendShapesData["mouth_type"] = jsondata["mouth_type"].ToString();
            }

            if (jsondata.Keys.Contains("nose_type"))
            {
                blendShapesData["nose_type"] = jsondata["nose_type"].ToString();
            }

            if (jsondata.Keys.Contains("face_type"))
            {
                blendShapesData["face_type"] = jsondata["face_type"].ToString();
            }

            if (jsondata.Keys.Contains("facedecal"))
            {
                userdata.FaceDecal = jsondata["facedecal"].ToString();
            }

            if (jsondata.Keys.Contains("pose"))
            {
                userdata.Pose = jsondata["pose"].ToString();
            }

            // Both collections are replaced as a whole, so any colour or blend-shape data the
            // mapper set on the record is dropped. Both callers assign the result back, which
            // works whether UserModeData is a class or a struct.
            userdata.AvatarPartColors = partsMap;
            userdata.BlendShapesData = blendShapesData;
            return userdata;
        }
    }
}
