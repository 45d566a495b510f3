/*
 * While the player is logged in, Update asks the chat route at most once per pollSeconds, with
 * only one request pending at a time. readChat then replaces the messages, the online nicknames
 * and ChatCore.admins as a whole. Sends and moderator actions go through post, which logs a
 * refusal, can set chatBanned and resets nextPoll so that the next Update polls at once.
 */
using System.Collections.Generic;
using UnityEngine;
using Martian.UI;
using Martian.UI.Chat;

namespace Martian {
/// <summary>The lobby chat, polled from the server: messages, the online roster and the moderators.</summary>
public class SuperChat : MonoBehaviour {
	public static SuperChat s;

	public class MsgBtn {
		public int id;
		public string nickname;
		public string login;
		public string msgText;
		public int ban;
	}

	public List<MsgBtn> msgBtns = new List<MsgBtn>();
	public List<string> lobbyNicknames = new List<string>();
	public float pollSeconds = 1f;
	public bool isMod => phpLogin.logged && ChatCore.IsAdmin(phpLogin.formLogin);

	private bool polling;
	private float nextPoll;

	void Awake() {
		s = this;
	}

	void Update() {
		// The poll uses unscaled time, so a time scale of 0 does not stop it.
		if (!phpLogin.logged || polling || Time.unscaledTime < nextPoll) return;
		nextPoll = Time.unscaledTime + pollSeconds;
		polling = true;
		StartCoroutine(phpLogin.Request("chat", phpLogin.Form(), readChat));
	}

	// One line a message ("M", id, ban, login, nickname, text), a player online ("O") or a moderator ("A").
	void readChat(string text) {
		// The flag is cleared before the null check, so a failed request does not stop later
		// polls.
		polling = false;
		if (text == null) return;
		var messages = new List<MsgBtn>();
		var nicknames = new List<string>();
		var admins = new HashSet<string>();
		foreach (var line in text.Split('\n')) {
			var p = line.Split('\t');
			// Lines with an unknown tag or the wrong number of fields are skipped.
			if (p[0] == "M" && p.Length == 6)
				messages.Add(new MsgBtn { id = int.Parse(p[1]), ban = int.Parse(p[2]), login = p[3], nickname = p[4], msgText = p[5] });
			else if (p[0] == "O" && p.Length == 2) nicknames.Add(p[1]);
			else if (p[0] == "A" && p.Length == 2) admins.Add(p[1]);
		}
		// The new lists replace the old ones instead of being merged into them.
		msgBtns = messages;
		lobbyNicknames = nicknames;
		ChatCore.admins = admins;
	}

	public void SendChatText(string text) {
		var form = phpLogin.Form();
		form.AddField("text", text);
		post("chat/send", form);
	}

	public void ModActionById(string id, string action) {
		var form = phpLogin.Form();
		form.AddField("id", id);
		form.AddField("action", action);
		post("chat/mod", form);
	}

	public void ModActionByLogin(string login, string action) {
		var form = phpLogin.Form();
		form.AddField("target", login);
		form.AddField("action", action);
		post("chat/mod", form);
	}

	void post(string route, WWWForm form) {
		StartCoroutine(phpLogin.Request(route, form, reply => {
			var answer = SimpleJson.Parse(reply);
			if (answer != null && answer.GetBool("ok") == false) {
				Debug.Log("[SuperChat] " + answer.GetString("error"));
				if (answer.GetBool("chatBanned") == true) phpLogin.chatBanned = true;
			}
			// nextPoll is reset whether or not the server accepted the post.
			nextPoll = 0;
		}));
	}
}
}
