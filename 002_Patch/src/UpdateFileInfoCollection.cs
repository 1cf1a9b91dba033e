/*
 * Gathers update files in one shared static list, merging any repeat of a full path into the first
 * entry.
 */
using System.Windows.Forms;
using System.Collections;

namespace Patch
{
	/// <summary>
	/// 更新文件的集合类
	/// </summary>
	internal class UpdateFileInfoCollection
	{
		//更新文件的列表
		public static ArrayList UpdateFileInfoList = new ArrayList();

		//添加一个更新文件，如果该更新文件已经存在则在其后面添加目标目录
		public static void Add(UpdateFileInfo updateFileInfo)
		{
			bool flag = true;

			foreach(UpdateFileInfo fileInfo in UpdateFileInfoList)
			{
				if(fileInfo.FullFileName == updateFileInfo.FullFileName)
				{
					// Only the duplicate's TagetDir is carried over; the duplicate object and its
					// own TagetDirList are not kept.
					fileInfo.UpdateTagetDirList(updateFileInfo.TagetDir);
					flag = false;
					break;
				}
			}

			if(flag)
			{
				UpdateFileInfoList.Add(updateFileInfo);
			}
		}

	}
}
