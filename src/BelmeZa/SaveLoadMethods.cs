/*
 * Contract for the reader/writer that SaveMethodGlobal hands each file to: whole-file or
 * single-manager save and load, given the disk path and the managers registered there, each
 * returning success.
 */
using UnityEngine;
using System.Collections.Generic;

namespace BelmeZa
{
	public interface SaveLoadMethods
	{
		bool SaveToFile(string a_Path, List<SaveMethodGlobal.RegisteredDataFile> a_RegsData);

		bool SavePartialToFile(string a_Path, string a_ManagerId, List<SaveMethodGlobal.RegisteredDataFile> a_RegsData);


		bool LoadFromFile(string a_Path, List<SaveMethodGlobal.RegisteredDataFile> a_RegsData);

		bool LoadPartialFromFile(string a_Path, string a_ManagerId, List<SaveMethodGlobal.RegisteredDataFile> a_RegsData);

	}
}
