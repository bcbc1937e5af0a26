using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Tick.Tests
{
	[Collection("GameDatabase")]
	public class ClientUtilityTests
	{
		[Fact]
		public void UtilityAcceptsAndRefusesAsItsCallersExpect()
		{
			// Config values arrive from the JSON reader as int, long or double and are read as the caller's type.
			var conf = new Dictionary<string, object> { { "count", 3L }, { "ratio", 2 }, { "flags", new object[] { 1, 2 } }, { "name", "x" } };
			Assert.Equal(3, conf.GetValue("count", 0));
			Assert.Equal(2.0, conf.GetValue("ratio", 0.0));
			Assert.Equal(new[] { 1, 2 }, conf.GetValue<int[]>("flags", null));
			Assert.Equal("fallback", conf.GetValue("missing", "fallback"));

			var label = new GameObject("error").AddComponent<UILabel>();
			Assert.Equal(TextField.ValidationStatus.Invalid, Utility.UsernameValidator("   ", label));
			Assert.Equal(LanguageManager.Translate("error_username_blank"), label.text);
			// A name that is not blank waits for the server's UserExists reply.
			Assert.Equal(TextField.ValidationStatus.Waiting, Utility.UsernameValidator("knight", label));

			Assert.True(Utility.IsEmailFormat("player@example.org"));
			Assert.False(Utility.IsEmailFormat("player@example"));
			Assert.False(Utility.IsEmailFormat("player example@example.org"));
		}
	}
}
