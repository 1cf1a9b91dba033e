/*
 * Describes one update file and the distinct target directories it updates.
 */
using System.Collections;
using System.Windows.Forms;

namespace Patch
{
	/// <summary>
	/// 更新文件信息
	/// </summary>
	internal class UpdateFileInfo
	{
		public string FullFileName;								//全路径文件名
		public string FileName;									//文件名
		public string TagetDir;									//目标目录
		public ArrayList TagetDirList = new ArrayList();		//一个更新文件可能更新几个目标文件

		public void UpdateTagetDirList(string tagetDirStr)
		{
			foreach(string str in TagetDirList)
			{
				// Matching is exact string equality, so differing case or a trailing slash counts
				// as a new directory.
				if(str == tagetDirStr)
					return;
			}
			TagetDirList.Add(tagetDirStr);

		}
	}
}
