/*
 * Plain data: file extensions, their description and the current folder.
 */
using System;
using System.Collections.Generic;

public class folderInfo
{
	public List<string> extensions;
	public System.String description;
	public System.String current_folder;
}
