/*
 * A lazily created singleton of text and layout helpers for UI. Its constructor fills the shared
 * TextColorDic with four keyword-to-color pairs, and replaceTextColor wraps each occurrence of
 * those keywords in rich-text color tags. Other helpers break text with newlines, grow a
 * RectTransform around its pivot and add a strike-through mark to each character.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Text;
using UnityEngine.UI;

public class UIHelper {
    /// <summary>
    /// Static, but stays null until GetInstance first builds the instance; each later GetInstance
    /// call returns that same instance, so the dictionary is filled once.
    /// </summary>
    public static Dictionary<string, string> TextColorDic;
    private static UIHelper instance;
    public static UIHelper GetInstance() {
        if (instance == null) {
            instance = new UIHelper();
        }
        return instance;
    }
    private UIHelper() {
        TextColorDic = new Dictionary<string, string>();
        string key;

        key = UTF8String("燃烧");
        // Values are color names placed directly into the rich-text tag by replaceWordColor.
        TextColorDic[key] = "orange";
        key = UTF8String("出血");
        TextColorDic[key] = "red";
        key = UTF8String("毒");
        TextColorDic[key] = "purple";
        key = UTF8String("暴击");
        TextColorDic[key] = "yellow";
    }

    public void replaceTextColor(ref string text) {
        var enumerator = TextColorDic.GetEnumerator();
        while (enumerator.MoveNext()) {
            // Round-trips the key through UTF-8 before looking up its color, so the lookup relies
            // on the key coming back unchanged.
            string key = UTF8String(enumerator.Current.Key);
            replaceWordColor(ref text, key, TextColorDic[key]);
        }
    }

    public void replaceWordColor(ref string text, string word, string color) {
        // Collects the start index of every place where the word matches the text, checking each
        // position of the text in turn.
        List<int> positionOffset = new List<int>();
        int index = 0;
        for (int index0 = 0; index0 < text.Length; index0++) {
            int checkPos = index0;
            int index1 = 0;
            for (; index1 < word.Length; index1++) {
                if (checkPos >= text.Length || text[checkPos] != word[index1]) {
                    break;
                }
                checkPos = checkPos + 1;
            }
            if (index1 == word.Length) {
                index = checkPos;
                positionOffset.Add(index0);
            }
        }
        if (positionOffset.Count > 0) {
            List<string> textParts = new List<string>();
            index = 0;
            // Cuts out the text between matches; each step moves index to the end of the current
            // match (match start plus word length).
            for (int index0 = 0; index0 < positionOffset.Count; index0++) {
                string part = text.Substring(index, positionOffset[index0] - index);
                textParts.Add(part);
                index = index + (positionOffset[index0] - index) + word.Length;
            }
            string lastPart = text.Substring(index, text.Length - index);
            textParts.Add(lastPart);
            var strBuilder = new StringBuilder();
            // Puts every cut part back, adding the colored word after each part but the last.
            // Example: text "abXab", word "ab" gives matches 0 and 3 and parts "", "X", "", so the
            // result is the tagged "ab", then X, then the tagged "ab".
            for (int index0 = 0; index0 < textParts.Count - 1; index0++) {
                strBuilder.Append(textParts[index0]);
                strBuilder.AppendFormat("<color={0}>{1}</color>", color, word);
            }
            strBuilder.Append(textParts[textParts.Count - 1]);
            text = strBuilder.ToString();
        }
    }

    public string UTF8String(string input) {
        System.Text.Encoding ascii = new System.Text.UTF8Encoding();
        var stringBytes = ascii.GetBytes(input);
        return ascii.GetString(stringBytes);
    }

    public void divideText(ref string text, int length) {
        // Example: a 10-character text with length 4 gives parts 2; newlines go in at index 3,
        // then at index 7 of the already lengthened text.
        int parts = text.Length / length;
        int offset = 0;
        for (int i = 0; i < parts; i++) {
            int pos = i * length + length + offset;
            if (pos < text.Length) {
                text = text.Insert(pos - 1, "\n");
            }
        }
    }

    public void resizeUI(RectTransform oldTran, Vector2 deltaSize) {
        // Splits the growth by the pivot so the pivot point stays put. Example: pivot x 0.5 and
        // delta x 10 move offsetMin.x by -5 and offsetMax.x by +5.
        oldTran.offsetMin = oldTran.offsetMin - new Vector2(deltaSize.x * oldTran.pivot.x, deltaSize.y * oldTran.pivot.y);
        oldTran.offsetMax = oldTran.offsetMax + new Vector2(deltaSize.x * (1f - oldTran.pivot.x), deltaSize.y * (1f - oldTran.pivot.y));
    }

    public string StrikeThrough(string s) {
        string strikethrough = "";
        foreach (char c in s) {
            // U+0336 is a combining long stroke overlay; adding it after each character draws a
            // line through it.
            strikethrough += c + "\u0336";
        }
        return strikethrough;
    }
}
