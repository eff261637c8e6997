/*
 * Builds local file paths for downloaded and hot-update content and hashes file bytes. Every
 * writable path starts from MelderixMgr's PersistentDataPath through GetWritePath, so MelderixMgr.Init must
 * have set that path first. Update content goes under an "update" folder, bundled content goes
 * under MelderixGamePath, and download lists are kept per version. GetFileMD5 gives a Base64 digest, so
 * content can be compared by its hash.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace Avatar
{
	public class FileUtils : Singleton<FileUtils>
	{
		static readonly string UPDATE_PATH = "update";
		static readonly string ASSETBUNDLES_PATH = "assetbundles";
		static readonly string DOWN_LIST_CFG = "downlist.cfg";
		static readonly string UNITY_DOWNLIST_FILES = "unity_downlist_files";
		/// <summary>
		/// 获取本地存储路径
		/// 非沙箱路径，会将路径存储在本地
		/// 提供下载资源的本地存储路径
		/// </summary>
		public string GetWritePath(string path)
		{
			StringBuilder s_text_builder = new StringBuilder();
			// Joins with '/', so a path of "update" gives <persistentDataPath>/update.
			s_text_builder.Append(MelderixMgr.GetInstance().PersistentDataPath).Append(Path.AltDirectorySeparatorChar).Append(path);
			return s_text_builder.ToString();
		}
		public bool IsDirectoryExists(string path)
		{
			return Directory.Exists(path);
		}

		/// <summary>
		/// 更新资源存储路径 - 热更资源存储目录
		/// </summary>
		/// <returns></returns>
		public string GetUpdatePath()
		{
			return GetWritePath(UPDATE_PATH);
		}
        /// <summary>
        /// 提供下载路径
        /// 热更资源的本地存储路径
        /// </summary>
        public string GetFileUpdatePath(string fileName = "")
		{

			return Path.Combine(GetWritePath(UPDATE_PATH), fileName);
		}

		public string GetFilePathViaAssetBundlesPath(string fileName)
		{

			string pathInDevice = "";
			pathInDevice = Path.Combine(MelderixMgr.GetInstance().MelderixGamePath, ASSETBUNDLES_PATH, fileName);

			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				pathInDevice = "file://" + pathInDevice;
			}

			return pathInDevice;
		}		
		public string GetFileUpdateAssetsPath(string fileName)
		{
			return Path.Combine(GetUpdatePath(), ASSETBUNDLES_PATH, fileName);
		}

		public string GetDownListFilePath(string version)
		{
			// For version "1.2" this gives
			// <persistentDataPath>/unity_downlist_files/1.2/downlist.cfg.
			return GetWritePath(Path.Combine(UNITY_DOWNLIST_FILES, version, DOWN_LIST_CFG));
		}
		/// <summary>
		/// 文件md5
		/// </summary>
		/// <param name="fileData"></param>
		/// <returns></returns>
		public string GetFileMD5(byte[] fileData)
		{
			try
			{
				using (MD5 md5 = new MD5CryptoServiceProvider())
				{
					// The 16-byte MD5 digest becomes a 24-character Base64 string, not hex.
					return Convert.ToBase64String(md5.ComputeHash(fileData));
				}
			}
			catch (Exception ex)
			{
				// Any failure is rethrown as a plain Exception that keeps only the original
				// message.
				throw new Exception("md5file() fail, error:" + ex.Message);
			}
		}
	}
}
