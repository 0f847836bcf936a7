/*
 * Performs a read-modify-write on a JSON blob: loads the string, parses it, lets a callback edit
 * it, then pretty-prints and stores the callback's chosen value with backup enabled. A load
 * failure is reported and treated as missing data, so the callback sees null.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Serialization;

using Awaiter;
using Qualeza.Classes;
using Nsb.Classes;

namespace Qualeza.Classes
{
	[IgnoreNamespace]
	public class FileManager
	{
		[AlternateSignature]
		public extern static void UpdateFileAw(Await awp, string parKey, string rowKey, Action<object> fnModify);

		[AlternateSignature]
		public extern static void UpdateFileAw(Await awp, string parKey, string rowKey, Action<object, object[]> fnModify);

		[AlternateSignature]
		public extern static void UpdateFileAw(Await awp, string parKey, string rowKey, Action<object> fnModify, Action fnComplete);

		public static void UpdateFileAw(Await awp, string parKey, string rowKey, Action<object, object[]> fnModify, Action fnComplete)
		{
			// Callers using the shorter overloads get a no-op completion.
			fnComplete = fnComplete ?? new Action(Helpers.NoOp);

			new Await()
				.AddAw(FileBlobBase.RetrieveBlobStringAw, parKey, rowKey)
				.HandleDl("Blob Load Error", delegate(Await aw)
				{
					Inform.Error("Could not load {0}", Nsb.Classes.Uri.Join(parKey, rowKey));
					// A null result lets the chain continue as if the blob were empty.
					aw.Result = null;
					aw.Done();
				})
				.AddDl(delegate(Await aw)
				{
					object data = aw.Result == null ? null : Json.Parse( (string) aw.Result);

					// Output starts holding the parsed data, so a callback that only mutates data
					// in place still has it saved.
					object[] output = (object[]) (object) new List<object>(data);
					fnModify(data, output);

					string json = Rx.PrettyJson(output[0]);

					Nsb.Classes.Uri.BumpVersion();

					new Await()
						.AddAw(FileBlobBase.StoreBlobStringAw, new Dictionary(new object[]
					{
						"partitionKey", parKey,
						"rowKey", rowKey,
						"content", json,
						"backup", true,
					}))
						.AddFn(fnComplete)
						.Commit(aw);
				})
				.Commit(awp);
		}
	}
}
