/*
 * Keeps a two-way mapping between prefixed command names and integer command ids. The constructor
 * fills one dictionary, GetCmdId looks names up directly, and GetCmdName scans the same dictionary
 * in reverse.
 */
using UnityEngine;
using System.Collections.Generic;

namespace MELDERIX
{
	public class BaseCmd
	{
		/// <summary>
		/// Protected so subclasses can add or override entries. Ids should stay unique: with
		/// duplicates, GetCmdName returns whichever key enumeration reaches first.
		/// </summary>
		protected Dictionary<string, int> cmdMap = new Dictionary<string, int>();
		
		
		
		/// <summary>
		/// Names carry the "MELDERIX." prefix, so lookups must use the full prefixed name; ids
		/// 100-102 are transport-level, 6401 and up are game commands.
		/// </summary>
		public BaseCmd()
		{	
			// 网络通讯
			
			cmdMap["MELDERIX.Auth"] = 100;
			cmdMap["MELDERIX.Heartbeat"] = 101;
			cmdMap["MELDERIX.Ping"] = 102;

			// cmd
			cmdMap["MELDERIX.Login"] = 6401;
			cmdMap["MELDERIX.Enter"] = 6402;
			cmdMap["MELDERIX.OnUpdateAccountAttributes"] = 6403;
			cmdMap["MELDERIX.OnPlayerLogin"] = 6404;
			cmdMap["MELDERIX.OnPlayerEnter"] = 6405;
			cmdMap["MELDERIX.Leave"] = 6406;
			cmdMap["MELDERIX.OnPlayerLeave"] = 6407;
			cmdMap["MELDERIX.Ready"] = 6408;
			cmdMap["MELDERIX.OnPlayerReady"] = 6409;
			cmdMap["MELDERIX.Start"] = 6410;
			cmdMap["MELDERIX.OnGameStart"] = 6411;
			cmdMap["MELDERIX.Kickout"] = 6412;
			cmdMap["MELDERIX.ChangeCaptain"] = 6413;
			cmdMap["MELDERIX.OnChangeCaptain"] = 6414;
			cmdMap["MELDERIX.Escape"] = 6415;
			cmdMap["MELDERIX.OnPlayerEscape"] = 6416;
			cmdMap["MELDERIX.Disband"] = 6417;
		    cmdMap["MELDERIX.ChangeSeat"] = 6418;
		    cmdMap["MELDERIX.OnPlayerChangeSeat"] = 6419;
		    cmdMap["MELDERIX.UpdateSstoken"] = 6420;
			cmdMap["MELDERIX.JoinBot"] = 6421;
			cmdMap["MELDERIX.OnGameFinish"] = 6422;
			cmdMap["MELDERIX.Loaded"] = 6423;
		}
		
		/// <summary>
		/// 获取指令ID对应的名字
		/// </summary>
		/// <returns>The cmd name.</returns>
		/// <param name="cmdId">Cmd identifier.</param>
		public string GetCmdName(int cmdId)
		{
			if( cmdMap.Count > 0 )
			{
				// Linear scan over every entry, since there is no reverse dictionary; for example,
				// GetCmdName(6401) yields "MELDERIX.Login", while an unknown id such as 9999 falls
				// through to null.
				foreach(string k in cmdMap.Keys)
				{
					if(cmdMap[k] == cmdId)
					{
						return k;
					}	
				}
			}	
			
			return null;
		}
		
		public int GetCmdId(string cmdName)
		{
			// ContainsKey guards the indexer against KeyNotFoundException; a null name would still
			// throw ArgumentNullException here.
			if( cmdMap.Count > 0 && cmdMap.ContainsKey(cmdName))
			{
				return cmdMap[cmdName];
			}
			
			// -1 is the not-found sentinel, as no registered id is negative.
			return -1;
		}
	}
}
