/*
 * Turns a Unicode message into a string of single-byte values in one left-to-right pass over its
 * characters. ConvertWinMessageToDosMessage sorts each character into ASCII letter, ASCII digit,
 * other ASCII, or above 126, holds it back by one step so the character after it is known, and
 * then writes the held one at a tracked insert point. Runs that begin with an ASCII letter are
 * appended in reading order, while runs of characters above 126 are inserted at a fixed point, so
 * they come out reversed with digit groups kept in order. The four Get…CharacterSyntax tables give
 * the byte for a first, middle, last or special form, and the Is… predicates decide which table
 * applies and when two characters fold into one. All working state lives in the locals of a single
 * call.
 */
using System.Threading;

namespace MivaBex
{
    /// <summary>
    /// Declares no fields, so a call depends only on its message and on the culture of the calling
    /// thread, and nothing carries over from one call to the next.
    /// </summary>
    public class CMessageConvert
    {
        public CMessageConvert()
        {
        }

        /// <summary>
        /// Converts one Windows message into the shaped single-byte form in a single pass, and
        /// returns it as a string whose chars carry the target byte values. An empty message
        /// returns an empty string; a null message fails before any work is done.
        /// </summary>
        public string ConvertWinMessageToDosMessage(string sMessage)
        {
            bool bLatin = false;
            bool bNumeric = false;
            bool bPunctuation = false;
            // blnNumStart is true while the held characters of a mode-2 run are digits, and
            // intNumStart keeps the insert point where that digit group began, so the run can jump
            // back in front of the whole group once a non-digit is held.
            bool blnNumStart = false;

            // chCurr is the held character: each pass writes the character from the pass before
            // and then keeps the incoming one, so its form can be chosen knowing what follows it.
            // For "ab" the pass for 'b' writes 'a', and 'b' is still held when the loop ends and
            // is written by the blocks after it.
            char chCurr = ' ';
            // chSyntax receives the byte chosen by one of the Get…CharacterSyntax tables, cast
            // back to char so that String.Insert can place it.
            char chSyntax = ' ';
            // blnUniform carries the join state of the character last written in a mode-2 run; it
            // starts false and is refreshed after each write from IsUniformCharacter, or set to
            // true when a pair is folded.
            bool blnUniform = false;

            // Every leading digit or punctuation character is buffered, so the buffer and its count
            // hold as many as the message has.
            char[] chBuffer = new char[sMessage.Length];

            // nNumerics counts the characters waiting in chBuffer. Characters are buffered only in
            // mode 0, and the count goes back to 0 each time the buffer is written out, so only
            // the first run of a message can find anything in it.
            int nNumerics = 0x00;
            // byBuffIndex is 0 on the first pass of a mode-2 run, which flushes the buffer and
            // forces the first form, and 1 on every later pass. Any ASCII letter seen after mode 0
            // sets it back to 0.
            byte byBuffIndex = 0x00;
            // byLocation plays the same part for mode-1 runs: 0 means the next pass is the first
            // of the run and flushes the buffer, 1 means it only appends. Entering mode 2 resets
            // it to 0 so a later Latin run goes through the first-pass branch again.
            byte byLocation = 0x00;
            // byLeading turns non-zero only when the first character of the message is a digit or
            // ASCII punctuation; the block after the loop reads it to know that a buffer may still
            // be waiting.
            byte byLeading = 0x00;
            // byCurrLang holds the mode: 0 before any letter has been seen, 1 for a run begun by
            // an ASCII letter, 2 for a run of characters above 126. The character that sets it is
            // held, not written, so the new mode first acts on the following pass.
            byte byCurrLang = 0;

            // intCurr is the position in msg where the next character goes. In mode 1 it moves
            // right after every insert; in mode 2 it stays where it is, except inside a digit
            // group, so later characters land to the left of earlier ones.
            int intCurr = 0;
            int intNumStart = 0;

            // msg is rebuilt with String.Insert on every write because characters are placed at
            // intCurr, which in mode 2 is not the end of the string.
            string msg = "";

            // Each character is visited once. The body first reclassifies it, then may switch to
            // mode 1, and then runs exactly one of the mode-1 branch, the mode-2 branch or the
            // leading block.
            foreach (char chIncoming in sMessage.ToCharArray())
            {
                // Classification goes by the code: ASCII letters set bLatin, ASCII digits set
                // bNumeric, and other characters up to 126 set bPunctuation.
                // Everything above 126, which includes the Persian/Arabic letters and the
                // direction marks, leaves all three flags false.
                if ((chIncoming >= 'a' && chIncoming <= 'z') || (chIncoming >= 'A' && chIncoming <= 'Z'))
                {
                    bLatin = true;
                    bNumeric = false;
                    bPunctuation = false;
                }
                else if (chIncoming >= '0' && chIncoming <= '9')
                {
                    bLatin = false;
                    bNumeric = true;
                    bPunctuation = false;
                }
                else if (chIncoming <= 126)
                {
                    bLatin = false;
                    bNumeric = false;
                    bPunctuation = true;
                }
                else
                {
                    bLatin = false;
                    bNumeric = false;
                    bPunctuation = false;
                }

                // Outside mode 0 only an ASCII letter changes mode here. Setting intCurr to
                // msg.Length moves the insert point past everything written so far, so a Latin run
                // that follows a reversed run starts to its right; in mode 1, where every write is
                // at the end, the assignment leaves intCurr unchanged. byBuffIndex 0 makes the
                // next mode-2 run start with a fresh first pass. Mode 0 is skipped because the
                // leading block picks the first mode itself.
                if (byCurrLang != 0)
                {
                    if (bLatin && !bNumeric && !bPunctuation)
                    {
                        byCurrLang = 1;
                        intCurr = msg.Length;
                        byBuffIndex = 0;
                    }
                }

                // Modes 1 and 2 both end with continue, so the byLeading block below is reached only
                // while byCurrLang is still 0.
                switch (byCurrLang)
                {
                    // Mode 1 writes in reading order: every insert at intCurr is followed by
                    // intCurr++, so the held character goes after everything before it and keeps
                    // its own code, with no table applied.
                    case 1:
                        switch (byLocation)
                        {
                            // byLocation 0 marks the first pass of the run. For "12ab" the buffer
                            // holds '1' and '2', the pass for 'b' writes "12" and then 'a' to give
                            // "12a" with intCurr 3, and 'b' stays held until after the loop.
                            case 0:
                                //moving numeric, non-numeric
                                for (int ii = 0; ii < nNumerics; ii++)
                                {
                                    // Each buffered character is inserted at intCurr and intCurr
                                    // moves past it, so the buffer keeps its input order here,
                                    // unlike the mode-2 flush.
                                    msg = msg.Insert(intCurr, chBuffer[ii].ToString());
                                    intCurr++;
                                }

                                nNumerics = 0;
                                msg = msg.Insert(intCurr, chCurr.ToString());
                                // chCurr is replaced only after it has been written, which keeps
                                // the one-character delay the whole method relies on.
                                chCurr = chIncoming;
                                intCurr++;
                                // From here on the run only appends; byLocation stays 1 until a
                                // character above 126 switches the run to mode 2.
                                byLocation = 0x01;
                                break;

                            case 1:
                                msg = msg.Insert(intCurr, chCurr.ToString());
                                chCurr = chIncoming;
                                intCurr++;
                                break;
                        }

                        // Only a character above 126 ends mode 1; digits, spaces and other ASCII
                        // punctuation stay in the Latin run and are written in order. The test
                        // runs after the held character was written, so the last character of the
                        // Latin run is written as is, and the incoming character above 126 becomes
                        // the held character of the new mode-2 run.
                        if (!bLatin && !bNumeric && !bPunctuation)
                        {
                            byCurrLang = 2;
                            // byLocation goes back to 0 so that a later return to mode 1 flushes
                            // and starts its run through the first-pass branch.
                            byLocation = 0;
                        }
                        continue;

                    // Mode 2 writes each held character at an intCurr that stays fixed outside
                    // digit groups, so each write lands to the left of the one before and the run
                    // comes out reversed. Held characters A, B and C written at position 5 leave
                    // the bytes for C, B, A from position 5 on.
                    case 2:
                        // The check is on the held character, not the incoming one, because the
                        // held one is what this pass writes. The first digit of a number records
                        // its insert point in intNumStart. From then on intCurr advances so that the
                        // digits keep their left-to-right order inside the reversed run.
                        if (chCurr >= '0' && chCurr <= '9')
                        {
                            if (!blnNumStart)
                            {
                                blnNumStart = true;
                                intNumStart = intCurr;
                            }
                        }
                        else if (blnNumStart)
                        {
                            blnNumStart = false;
                            // Leaving a digit group sends intCurr back to where the group began,
                            // so the next character goes in front of the whole group. For held X,
                            // '1', '2', Y from position 0: X gives "X", '1' opens the group at 0
                            // giving "1X" with intCurr 1, '2' gives "12X" with intCurr 2, and Y
                            // resets intCurr to 0 giving "Y12X" (shown by source characters, not
                            // bytes).
                            intCurr = intNumStart;
                        }

                        // byBuffIndex separates the first pass of the run from every later pass.
                        switch (byBuffIndex)
                        {
                            // On the first pass the buffer left from mode 0 goes out first; since
                            // every buffered character is inserted at the same intCurr, the buffer
                            // is reversed like the rest of the run.
                            case 0:
                                //moving numeric, non-numeric
                                for (int ii = 0; ii < nNumerics; ii++)
                                {
                                    // Buffered characters go through the first-form table, so a
                                    // buffered '1' becomes 1 + 128 = 129, while ASCII punctuation
                                    // such as '.' falls to the default case and keeps its code 46.
                                    chSyntax = (char)(GetFirstCharacterSyntax(chBuffer[ii], byLocation));
                                    msg = msg.Insert(intCurr, chSyntax.ToString());
                                }
                                nNumerics = 0;

                                // A held 1604 followed by an incoming 1575 is folded into the
                                // single held value 114 and nothing is written on this pass; the
                                // incoming 1575 is dropped instead of being held, and blnUniform
                                // is set so the folded value is later given its first form.
                                if (IsSpecialCharacterAlef(chIncoming) && IsSpecialCharacterLam(chCurr))
                                {
                                    // For the message 1604 then 1575, the first pass folds the
                                    // pair here, and the block after the loop writes the folded
                                    // value with its first form, 114 + 128 = 242, so the result is
                                    // one character.
                                    chCurr = (char)114;
                                    blnUniform = true;
                                }
                                else
                                {
                                    // The first pass of a run takes the first form whatever was
                                    // written before it, since nothing of this run has been
                                    // written yet; 1575 here gives 16 + 128 = 144.
                                    chSyntax = (char)(GetFirstCharacterSyntax(chCurr, byLocation));
                                    // blnUniform records whether the character just written does
                                    // not join to the one after it. For these characters
                                    // IsUniformCharacter returns true: the letters 1570, 1569,
                                    // 1575, 1583 to 1586, 1688 and 1608, the ten ASCII digits,
                                    // and space. The next letter then starts a new joined group.
                                    blnUniform = IsUniformCharacter(chCurr);

                                    msg = msg.Insert(intCurr, chSyntax.ToString());
                                    chCurr = chIncoming;
                                }

                                // Every later pass of the run goes through case 1 until a Latin
                                // letter or the end of the loop sets byBuffIndex back to 0.
                                byBuffIndex = 0x01;

                                // When the character just written is a digit of an open group, the
                                // insert point moves past it so the next digit follows it in
                                // reading order.
                                if (blnNumStart)
                                {
                                    intCurr++;
                                }
                                break;

                            // case 1 chooses the held character's form by what follows it: an
                            // incoming ASCII punctuation character, a space included, makes it the
                            // last of its group, while a letter, digit or character above 126
                            // after it gives the first or middle form.
                            case 1:
                                if (bPunctuation)
                                {
                                    // Before punctuation, the characters IsSpecialCharacter
                                    // accepts (1575, 1593 and 1594) may take the special form;
                                    // every other character takes the last form even after a
                                    // non-joining one.
                                    if (IsSpecialCharacter(chCurr))
                                    {
                                        // For 1575 before punctuation the result is the first
                                        // form, 16 + 128 = 144, when the character written before
                                        // it does not join, and the special form, 17 + 128 = 145,
                                        // when it does.
                                        if (IsSpecialCharacterAlef(chCurr))
                                        {
                                            if (blnUniform)
                                            {
                                                chSyntax = (char)(GetFirstCharacterSyntax(chCurr, byLocation));
                                            }
                                            else
                                            {
                                                chSyntax = (char)(GetSpecialCharacterSyntax(chCurr, byLocation));
                                            }
                                        }
                                        else if (blnUniform)
                                        {
                                            // For 1593 after a non-joining character this gives 97
                                            // + 128 = 225, against 98 + 128 = 226 from the special
                                            // table in the else; 1594 likewise gives 229 here
                                            // against 230.
                                            chSyntax = (char)(GetLastCharacterSyntax(chCurr, byLocation));
                                        }
                                        else
                                        {
                                            chSyntax = (char)(GetSpecialCharacterSyntax(chCurr, byLocation));
                                        }
                                    }
                                    else
                                    {
                                        // Any other held character before punctuation takes the
                                        // last form; 1576 becomes 18 + 128 = 146 where its first
                                        // form would be 19 + 128 = 147.
                                        chSyntax = (char)(GetLastCharacterSyntax(chCurr, byLocation));
                                    }

                                    // blnUniform is refreshed only after the form is chosen,
                                    // because the choice above needs the value left by the
                                    // character written before.
                                    blnUniform = IsUniformCharacter(chCurr);

                                    msg = msg.Insert(intCurr, chSyntax.ToString());
                                    chCurr = chIncoming;
                                }
                                else
                                {
                                    // The same folding as on the first pass: a held 1604 with an
                                    // incoming 1575 becomes the held 114, and nothing is written
                                    // now.
                                    if (IsSpecialCharacterAlef(chIncoming) && IsSpecialCharacterLam(chCurr))
                                    {
                                        chCurr = (char)114;
                                        blnUniform = true;
                                    }
                                    else
                                    {
                                        // Without punctuation after it, the held character takes
                                        // the first form when the one before it does not join and
                                        // the middle form when it does. 1607 after 1608 gives 123
                                        // + 128 = 251, while after 1576 it gives 122 + 128 = 250.
                                        if (blnUniform)
                                        {
                                            chSyntax = (char)(GetFirstCharacterSyntax(chCurr, byLocation));
                                        }
                                        else
                                        {
                                            chSyntax = (char)(GetMiddleCharacterSyntax(chCurr, byLocation));
                                        }

                                        blnUniform = IsUniformCharacter(chCurr);

                                        msg = msg.Insert(intCurr, chSyntax.ToString());
                                        chCurr = chIncoming;
                                    }
                                }

                                // As on the first pass, an open digit group advances the insert
                                // point after each digit written.
                                if (blnNumStart)
                                {
                                    intCurr++;
                                }
                                break;
                        }
                        continue;
                }

                // This is reached only in mode 0. byLeading 0 means this is the very first character,
                // so all the run state is reset to its starting values.
                switch (byLeading)
                {
                    case 0x00:
                        chCurr = chIncoming;
                        intCurr = 0x00;
                        intNumStart = 0x00;
                        blnNumStart = false;
                        byLocation = 0x00;
                        byBuffIndex = 0x00;
                        nNumerics = 0x00;

                        // A first character above 126 starts mode 2 at once, and a first ASCII
                        // letter starts mode 1; either way it is only held in chCurr, and nothing
                        // is written yet, so byLeading stays 0.
                        if (!bLatin && !bNumeric && !bPunctuation)
                        {
                            byCurrLang = 2;
                        }
                        else if (bLatin && !bNumeric && !bPunctuation)
                        {
                            byCurrLang = 1;
                        }
                        else
                        {
                            // Leading digits and ASCII punctuation are buffered, not written.
                            // Their order in the output depends on which run they end up in front
                            // of. byLeading becomes non-zero so that later leading characters take
                            // the default branch.
                            chBuffer[nNumerics] = chIncoming;
                            // chBuffer has one slot per input character, so nNumerics cannot run
                            // past its end even when every character of the message is buffered.
                            nNumerics++;
                            byLeading++;
                        }
                        break;
                    // Later leading characters take the same choice but skip the reset, so the
                    // buffer keeps growing until a letter starts a run. chCurr is overwritten each
                    // time, which leaves the buffered characters only in chBuffer.
                    default:
                        chCurr = chIncoming;
                        if (!bLatin && !bNumeric && !bPunctuation)
                        {
                            byCurrLang = 2;
                        }
                        else if (bLatin && !bNumeric && !bPunctuation)
                        {
                            byCurrLang = 1;
                        }
                        else
                        {
                            chBuffer[nNumerics] = chIncoming;
                            nNumerics++;
                        }
                        break;
                }
            }
            // After the loop a buffer still holds characters only when no run had a later pass to
            // flush it: either the message had no letter at all, or its first letter was its last
            // character and is still held.
            if (byLeading > 0)
            {
                if (nNumerics > 0)
                {
                    // The order of the leftover buffer then depends on the thread's culture as
                    // TextInfo.IsRightToLeft reports it. A right-to-left culture gets first forms
                    // inserted at one point, so "12" becomes the bytes 130 then 129; any other
                    // culture gets the raw characters appended in order, so "12" stays "12".
                    if (Thread.CurrentThread.CurrentCulture.TextInfo.IsRightToLeft)
                    {
                        for (int ii = 0; ii < nNumerics; ii++)
                        {
                            chSyntax = (char)(GetFirstCharacterSyntax(chBuffer[ii], byLocation));
                            msg = msg.Insert(intCurr, chSyntax.ToString());
                        }
                    }
                    else
                    {
                        for (int ii = 0; ii < nNumerics; ii++)
                        {
                            msg = msg.Insert(intCurr, chBuffer[ii].ToString());
                            intCurr++;
                        }
                    }
                    nNumerics = 0;
                }
                byLeading = 0x00;
            }
            // A held character from a mode-2 run, even its only one, is the last letter of its word.
            // It takes the last form, or the first form if the character before it did not join.
            if (byCurrLang == 2)
            {
                // A held character left in a mode-2 run is written here. A message made of the
                // single character 1575 arrives with blnUniform still false and comes back as its
                // last form, 17 + 128 = 145.
                if (blnUniform)
                {
                    chSyntax = (char)(GetFirstCharacterSyntax(chCurr, byLocation));
                }
                else
                {
                    chSyntax = (char)(GetLastCharacterSyntax(chCurr, byLocation));
                }
                msg = msg.Insert(intCurr, chSyntax.ToString());
                byBuffIndex = 0x00;
            }
            // A held character from a mode-1 run, even its only one, is written as is. Only one of
            // these two blocks writes, the one of the run that is still open.
            if (byCurrLang == 1)
            {
                msg = msg.Insert(intCurr, chCurr.ToString());
                byLocation = 0x00;
            }
            return msg;
        }

        /// <summary>
        /// Maps a character to its first-form byte as the case value plus 128, so 1570 gives 13 +
        /// 128 = 141 and '0' gives 0 + 128 = 128. The four Get tables share most entries and differ
        /// only for characters with more than one form.
        /// </summary>
        private byte GetFirstCharacterSyntax(char chChar, byte byLocation)
        {
            // Every path through the switch assigns byResult, since the default covers all
            // unlisted characters, so the starting 255 never reaches the return.
            byte byResult = 255;

            switch (chChar)
            {
                case (char)1570:
                    byResult = 13;
                    break;
                case (char)1574:
                    byResult = 14;
                    break;
                case (char)1569:
                    byResult = 15;
                    break;
                case (char)1575:
                    byResult = 16;
                    break;
                case (char)1576:
                    byResult = 19;
                    break;
                case (char)1662:
                    byResult = 21;
                    break;
                case (char)1578:
                    byResult = 23;
                    break;
                case (char)1579:
                    byResult = 25;
                    break;
                case (char)1580:
                    byResult = 27;
                    break;
                case (char)1670:
                    byResult = 29;
                    break;
                case (char)1581:
                    byResult = 31;
                    break;
                case (char)1582:
                    byResult = 33;
                    break;
                case (char)1583:
                    byResult = 34;
                    break;
                case (char)1584:
                    byResult = 35;
                    break;
                case (char)1585:
                    byResult = 36;
                    break;
                case (char)1586:
                    byResult = 37;
                    break;
                case (char)1688:
                    byResult = 38;
                    break;
                case (char)1587:
                    byResult = 40;
                    break;
                case (char)1588:
                    byResult = 42;
                    break;
                case (char)1589:
                    byResult = 44;
                    break;
                case (char)1590:
                    byResult = 46;
                    break;
                case (char)1591:
                    byResult = 47;
                    break;
                case (char)1592:
                    byResult = 96;
                    break;
                case (char)1593:
                    byResult = 100;
                    break;
                case (char)1594:
                    byResult = 104;
                    break;
                case (char)1601:
                    byResult = 106;
                    break;
                case (char)1602:
                    byResult = 108;
                    break;
                case (char)1603:
                    byResult = 109;
                    break;
                case (char)1705:
                    byResult = 110;
                    break;
                case (char)1711:
                    byResult = 112;
                    break;
                case (char)1604:
                    byResult = 115;
                    break;
                case (char)1605:
                    byResult = 117;
                    break;
                case (char)1606:
                    byResult = 119;
                    break;
                case (char)1608:
                    byResult = 120;
                    break;
                case (char)1607:
                    byResult = 123;
                    break;
                // 1740, 1609 and 1610 share the first form 126, so each comes back as 126 + 128 =
                // 254.
                case (char)1740:
                    byResult = 126;
                    break;
                case (char)1609:
                    byResult = 126;
                    break;
                case (char)1610:
                    byResult = 126;
                    break;
                case (char)48:
                    byResult = (byte)0x00;
                    break;
                case (char)49:
                    byResult = (byte)0x01;
                    break;
                case (char)50:
                    byResult = (byte)0x02;
                    break;
                case (char)51:
                    byResult = (byte)0x03;
                    break;
                case (char)52:
                    byResult = (byte)0x04;
                    break;
                case (char)53:
                    byResult = (byte)0x05;
                    break;
                case (char)54:
                    byResult = (byte)0x06;
                    break;
                case (char)55:
                    byResult = (byte)0x07;
                    break;
                case (char)56:
                    byResult = (byte)0x08;
                    break;
                case (char)57:
                    byResult = (byte)0x09;
                    break;
                // 114 is also the value the conversion holds after folding 1604 with 1575; every
                // table maps it to itself, giving 114 + 128 = 242 whichever form is chosen.
                case (char)114:
                    byResult = 114;
                    break;
                // Both characters map to 160, and 160 + 128 wraps in the byte to 32.
                case (char)8206:
                case (char)8207:
                    byResult = 160;
                    break;
                // Any unlisted character keeps only the low 8 bits of its code: subtracting 128
                // here and adding it back below cancel modulo 256 in the default unchecked
                // context, so '.' (46) gives 46 and 1632 gives 96.
                default:
                    byResult = (byte)(chChar - 128);
                    break;
            }
            // byte += int narrows back to byte, which is where the wrap for the larger values
            // happens.
            byResult += 128;
            return byResult;
        }

        /// <summary>
        /// Middle-form table. It matches GetFirstCharacterSyntax except for 1575 (17 against 16),
        /// 1593 (99 against 100), 1594 (103 against 104) and 1607 (122 against 123).
        /// </summary>
        private byte GetMiddleCharacterSyntax(char chChar, byte byLocation)
        {
            byte byResult = 255;
            switch (chChar)
            {
                case (char)1570:
                    byResult = 13;
                    break;
                case (char)1574:
                    byResult = 14;
                    break;
                case (char)1569:
                    byResult = 15;
                    break;
                case (char)1575:
                    byResult = 17;
                    break;
                case (char)1576:
                    byResult = 19;
                    break;
                case (char)1662:
                    byResult = 21;
                    break;
                case (char)1578:
                    byResult = 23;
                    break;
                case (char)1579:
                    byResult = 25;
                    break;
                case (char)1580:
                    byResult = 27;
                    break;
                case (char)1670:
                    byResult = 29;
                    break;
                case (char)1581:
                    byResult = 31;
                    break;
                case (char)1582:
                    byResult = 33;
                    break;
                case (char)1583:
                    byResult = 34;
                    break;
                case (char)1584:
                    byResult = 35;
                    break;
                case (char)1585:
                    byResult = 36;
                    break;
                case (char)1586:
                    byResult = 37;
                    break;
                case (char)1688:
                    byResult = 38;
                    break;
                case (char)1587:
                    byResult = 40;
                    break;
                case (char)1588:
                    byResult = 42;
                    break;
                case (char)1589:
                    byResult = 44;
                    break;
                case (char)1590:
                    byResult = 46;
                    break;
                case (char)1591:
                    byResult = 47;
                    break;
                case (char)1592:
                    byResult = 96;
                    break;
                case (char)1593:
                    byResult = 99;
                    break;
                case (char)1594:
                    byResult = 103;
                    break;
                case (char)1601:
                    byResult = 106;
                    break;
                case (char)1602:
                    byResult = 108;
                    break;
                case (char)1603:
                    byResult = 109;
                    break;
                case (char)1705:
                    byResult = 110;
                    break;
                case (char)1711:
                    byResult = 112;
                    break;
                case (char)1604:
                    byResult = 115;
                    break;
                case (char)1605:
                    byResult = 117;
                    break;
                case (char)1606:
                    byResult = 119;
                    break;
                case (char)1608:
                    byResult = 120;
                    break;
                case (char)1607:
                    byResult = 122;
                    break;
                case (char)1740:
                    byResult = 126;
                    break;
                case (char)1609:
                    byResult = 126;
                    break;
                case (char)1610:
                    byResult = 126;
                    break;
                case (char)48:
                    byResult = (byte)0x00;
                    break;
                case (char)49:
                    byResult = (byte)0x01;
                    break;
                case (char)50:
                    byResult = (byte)0x02;
                    break;
                case (char)51:
                    byResult = (byte)0x03;
                    break;
                case (char)52:
                    byResult = (byte)0x04;
                    break;
                case (char)53:
                    byResult = (byte)0x05;
                    break;
                case (char)54:
                    byResult = (byte)0x06;
                    break;
                case (char)55:
                    byResult = (byte)0x07;
                    break;
                case (char)56:
                    byResult = (byte)0x08;
                    break;
                case (char)57:
                    byResult = (byte)0x09;
                    break;
                case (char)114:
                    byResult = 114;
                    break;
                case (char)8206:
                case (char)8207:
                    byResult = 160;
                    break;
                default:
                    byResult = (byte)(chChar - 128);
                    break;
            }
            byResult += 128;
            return byResult;
        }

        /// <summary>
        /// Last-form table, used before punctuation and for a held character that ends the message.
        /// Against the middle table it lowers the letters that change shape, such as 1576 (18
        /// against 19) and 1574 (124 against 14), and gives 1603 and 1705 the same 109.
        /// </summary>
        private byte GetLastCharacterSyntax(char chChar, byte byLocation)
        {
            byte byResult = 255;
            switch (chChar)
            {
                case (char)1570:
                    byResult = 13;
                    break;
                case (char)1574:
                    byResult = 124;
                    break;
                case (char)1569:
                    byResult = 15;
                    break;
                case (char)1575:
                    byResult = 17;
                    break;
                case (char)1576:
                    byResult = 18;
                    break;
                case (char)1662:
                    byResult = 20;
                    break;
                case (char)1578:
                    byResult = 22;
                    break;
                case (char)1579:
                    byResult = 24;
                    break;
                case (char)1580:
                    byResult = 26;
                    break;
                case (char)1705:
                    byResult = 109;
                    break;
                case (char)1670:
                    byResult = 28;
                    break;
                case (char)1601:
                    byResult = 105;
                    break;
                case (char)1581:
                    byResult = 30;
                    break;
                case (char)1582:
                    byResult = 32;
                    break;
                case (char)1603:
                    byResult = 109;
                    break;
                case (char)1583:
                    byResult = 34;
                    break;
                case (char)1584:
                    byResult = 35;
                    break;
                case (char)1585:
                    byResult = 36;
                    break;
                case (char)1586:
                    byResult = 37;
                    break;
                case (char)1688:
                    byResult = 38;
                    break;
                case (char)1587:
                    byResult = 39;
                    break;
                case (char)1588:
                    byResult = 41;
                    break;
                case (char)1589:
                    byResult = 43;
                    break;
                case (char)1590:
                    byResult = 45;
                    break;
                case (char)1591:
                    byResult = 47;
                    break;
                case (char)1592:
                    byResult = 96;
                    break;
                case (char)1593:
                    byResult = 97;
                    break;
                case (char)1594:
                    byResult = 101;
                    break;
                case (char)1711:
                    byResult = 111;
                    break;
                case (char)1602:
                    byResult = 107;
                    break;
                case (char)1604:
                    byResult = 113;
                    break;
                case (char)1605:
                    byResult = 116;
                    break;
                case (char)1606:
                    byResult = 118;
                    break;
                case (char)1608:
                    byResult = 120;
                    break;
                case (char)1607:
                    byResult = 121;
                    break;
                case (char)1740:
                    byResult = 124;
                    break;
                case (char)1609:
                    byResult = 126;
                    break;
                case (char)1610:
                    byResult = 124;
                    break;
                case (char)48:
                    byResult = (byte)0x00;
                    break;
                case (char)49:
                    byResult = (byte)0x01;
                    break;
                case (char)50:
                    byResult = (byte)0x02;
                    break;
                case (char)51:
                    byResult = (byte)0x03;
                    break;
                case (char)52:
                    byResult = (byte)0x04;
                    break;
                case (char)53:
                    byResult = (byte)0x05;
                    break;
                case (char)54:
                    byResult = (byte)0x06;
                    break;
                case (char)55:
                    byResult = (byte)0x07;
                    break;
                case (char)56:
                    byResult = (byte)0x08;
                    break;
                case (char)57:
                    byResult = (byte)0x09;
                    break;
                case (char)114:
                    byResult = 114;
                    break;
                case (char)8206:
                case (char)8207:
                    byResult = 160;
                    break;
                default:
                    byResult = (byte)(chChar - 128);
                    break;
            }
            byResult += 128;
            return byResult;
        }

        /// <summary>
        /// Special-form table, called only for the characters IsSpecialCharacter accepts when they
        /// come before punctuation. It matches GetLastCharacterSyntax except that 1593 gives 98
        /// instead of 97 and 1594 gives 102 instead of 101.
        /// </summary>
        private byte GetSpecialCharacterSyntax(char chChar, byte byLocation)
        {
            byte byResult = 255;
            switch (chChar)
            {
                case (char)1570:
                    byResult = 13;
                    break;
                case (char)1574:
                    byResult = 124;
                    break;
                case (char)1569:
                    byResult = 15;
                    break;
                case (char)1575:
                    byResult = 17;
                    break;
                case (char)1576:
                    byResult = 18;
                    break;
                case (char)1662:
                    byResult = 20;
                    break;
                case (char)1578:
                    byResult = 22;
                    break;
                case (char)1579:
                    byResult = 24;
                    break;
                case (char)1580:
                    byResult = 26;
                    break;
                case (char)1705:
                    byResult = 109;
                    break;
                case (char)1670:
                    byResult = 28;
                    break;
                case (char)1601:
                    byResult = 105;
                    break;
                case (char)1581:
                    byResult = 30;
                    break;
                case (char)1582:
                    byResult = 32;
                    break;
                case (char)1603:
                    byResult = 109;
                    break;
                case (char)1583:
                    byResult = 34;
                    break;
                case (char)1584:
                    byResult = 35;
                    break;
                case (char)1585:
                    byResult = 36;
                    break;
                case (char)1586:
                    byResult = 37;
                    break;
                case (char)1688:
                    byResult = 38;
                    break;
                case (char)1587:
                    byResult = 39;
                    break;
                case (char)1588:
                    byResult = 41;
                    break;
                case (char)1589:
                    byResult = 43;
                    break;
                case (char)1590:
                    byResult = 45;
                    break;
                case (char)1591:
                    byResult = 47;
                    break;
                case (char)1592:
                    byResult = 96;
                    break;
                case (char)1593:
                    byResult = 98;
                    break;
                case (char)1594:
                    byResult = 102;
                    break;
                case (char)1711:
                    byResult = 111;
                    break;
                case (char)1602:
                    byResult = 107;
                    break;
                case (char)1604:
                    byResult = 113;
                    break;
                case (char)1605:
                    byResult = 116;
                    break;
                case (char)1606:
                    byResult = 118;
                    break;
                case (char)1608:
                    byResult = 120;
                    break;
                case (char)1607:
                    byResult = 121;
                    break;
                case (char)1740:
                    byResult = 124;
                    break;
                case (char)1609:
                    byResult = 126;
                    break;
                case (char)1610:
                    byResult = 124;
                    break;
                case (char)48:
                    byResult = (byte)0x00;
                    break;
                case (char)49:
                    byResult = (byte)0x01;
                    break;
                case (char)50:
                    byResult = (byte)0x02;
                    break;
                case (char)51:
                    byResult = (byte)0x03;
                    break;
                case (char)52:
                    byResult = (byte)0x04;
                    break;
                case (char)53:
                    byResult = (byte)0x05;
                    break;
                case (char)54:
                    byResult = (byte)0x06;
                    break;
                case (char)55:
                    byResult = (byte)0x07;
                    break;
                case (char)56:
                    byResult = (byte)0x08;
                    break;
                case (char)57:
                    byResult = (byte)0x09;
                    break;
                case (char)114:
                    byResult = 114;
                    break;
                case (char)8206:
                case (char)8207:
                    byResult = 160;
                    break;
                default:
                    byResult = (byte)(chChar - 128);
                    break;
            }
            byResult += 128;
            return byResult;
        }

        /// <summary>
        /// Only blnResult decides the answer, and every character not given true falls to false.
        /// ASCII punctuation other than space and the folded value 114 therefore return false, so
        /// after a held '.' the next character in the run gets a middle form rather than a first
        /// form.
        /// </summary>
        private bool IsUniformCharacter(char chChar)
        {
            byte byValue = 255;
            bool blnResult = false;
            switch (chChar)
            {
                case (char)1570:
                    byValue = 13;
                    blnResult = true;
                    break;
                case (char)1574:
                    byValue = 14;
                    break;
                case (char)1569:
                    byValue = 15;
                    blnResult = true;
                    break;
                case (char)1575:
                    byValue = 16;
                    blnResult = true;
                    break;
                case (char)1576:
                    byValue = 18;
                    break;
                case (char)1662:
                    byValue = 20;
                    break;
                case (char)1578:
                    byValue = 22;
                    break;
                case (char)1579:
                    byValue = 24;
                    break;
                case (char)1580:
                    byValue = 26;
                    break;
                case (char)1670:
                    byValue = 28;
                    break;
                case (char)1581:
                    byValue = 30;
                    break;
                case (char)1582:
                    byValue = 32;
                    break;
                case (char)1583:
                    byValue = 34;
                    blnResult = true;
                    break;
                case (char)1584:
                    byValue = 35;
                    blnResult = true;
                    break;
                case (char)1585:
                    byValue = 36;
                    blnResult = true;
                    break;
                case (char)1586:
                    byValue = 37;
                    blnResult = true;
                    break;
                case (char)1688:
                    byValue = 38;
                    blnResult = true;
                    break;
                case (char)1587:
                    byValue = 39;
                    break;
                case (char)1588:
                    byValue = 41;
                    break;
                case (char)1589:
                    byValue = 43;
                    break;
                case (char)1590:
                    byValue = 45;
                    break;
                case (char)1591:
                    byValue = 47;
                    break;
                case (char)1592:
                    byValue = 96;
                    break;
                case (char)1593:
                    byValue = 97;
                    break;
                case (char)1594:
                    byValue = 101;
                    break;
                case (char)1601:
                    byValue = 105;
                    break;
                case (char)1602:
                    byValue = 107;
                    break;
                case (char)1603:
                    byValue = 109;
                    break;
                case (char)1705:
                    byValue = 109;
                    break;
                case (char)1711:
                    byValue = 111;
                    break;
                case (char)1604:
                    byValue = 113;
                    break;
                case (char)1605:
                    byValue = 116;
                    break;
                case (char)1606:
                    byValue = 118;
                    break;
                case (char)1608:
                    byValue = 120;
                    blnResult = true;
                    break;
                case (char)1607:
                    byValue = 121;
                    break;
                case (char)1740:
                    byValue = 124;
                    break;
                case (char)1609:
                    byValue = 126;
                    break;
                case (char)1610:
                    byValue = 124;
                    break;
                case (char)48:
                    byValue = (byte)0x00;
                    blnResult = true;
                    break;
                case (char)49:
                    byValue = (byte)0x01;
                    blnResult = true;
                    break;
                case (char)50:
                    byValue = (byte)0x02;
                    blnResult = true;
                    break;
                case (char)51:
                    byValue = (byte)0x03;
                    blnResult = true;
                    break;
                case (char)52:
                    byValue = (byte)0x04;
                    blnResult = true;
                    break;
                case (char)53:
                    byValue = (byte)0x05;
                    blnResult = true;
                    break;
                case (char)54:
                    byValue = (byte)0x06;
                    blnResult = true;
                    break;
                case (char)55:
                    byValue = (byte)0x07;
                    blnResult = true;
                    break;
                case (char)56:
                    byValue = (byte)0x08;
                    blnResult = true;
                    break;
                case (char)57:
                    byValue = (byte)0x09;
                    blnResult = true;
                    break;
                // Space is the one ASCII character outside the digits that returns true, so a
                // letter after a space in a mode-2 run gets a first form.
                case (char)32:
                    blnResult = true;
                    break;
                default:
                    byValue = 0x20;
                    break;
            }
            byValue += 128;
            return blnResult;
        }

        /// <summary>
        /// True only for 1575, 1593 and 1594, the characters that may take the special form when
        /// they come before punctuation.
        /// </summary>
        private bool IsSpecialCharacter(char chChar)
        {
            byte byValue = 255;
            bool blnResult = false;
            switch (chChar)
            {
                case (char)1570:
                    byValue = 13;
                    break;
                case (char)1574:
                    byValue = 14;
                    break;
                case (char)1569:
                    byValue = 15;
                    break;
                case (char)1575:
                    byValue = 16;
                    blnResult = true;
                    break;
                case (char)1576:
                    byValue = 18;
                    break;
                case (char)1662:
                    byValue = 20;
                    break;
                case (char)1578:
                    byValue = 22;
                    break;
                case (char)1579:
                    byValue = 24;
                    break;
                case (char)1580:
                    byValue = 26;
                    break;
                case (char)1670:
                    byValue = 28;
                    break;
                case (char)1581:
                    byValue = 30;
                    break;
                case (char)1582:
                    byValue = 32;
                    break;
                case (char)1583:
                    byValue = 34;
                    break;
                case (char)1584:
                    byValue = 35;
                    break;
                case (char)1585:
                    byValue = 36;
                    break;
                case (char)1586:
                    byValue = 37;
                    break;
                case (char)1688:
                    byValue = 38;
                    break;
                case (char)1587:
                    byValue = 39;
                    break;
                case (char)1588:
                    byValue = 41;
                    break;
                case (char)1589:
                    byValue = 43;
                    break;
                case (char)1590:
                    byValue = 45;
                    break;
                case (char)1591:
                    byValue = 47;
                    break;
                case (char)1592:
                    byValue = 96;
                    break;
                case (char)1593:
                    byValue = 97;
                    blnResult = true;
                    break;
                case (char)1594:
                    byValue = 101;
                    blnResult = true;
                    break;
                case (char)1601:
                    byValue = 105;
                    break;
                case (char)1602:
                    byValue = 107;
                    break;
                case (char)1603:
                    byValue = 109;
                    break;
                case (char)1705:
                    byValue = 109;
                    break;
                case (char)1711:
                    byValue = 111;
                    break;
                case (char)1604:
                    byValue = 113;
                    break;
                case (char)1605:
                    byValue = 116;
                    break;
                case (char)1606:
                    byValue = 118;
                    break;
                case (char)1608:
                    byValue = 120;
                    break;
                case (char)1607:
                    byValue = 121;
                    break;
                case (char)1740:
                    byValue = 124;
                    break;
                case (char)1609:
                    byValue = 126;
                    break;
                case (char)1610:
                    byValue = 124;
                    break;
                case (char)48:
                    byValue = (byte)0x00;
                    break;
                case (char)49:
                    byValue = (byte)0x01;
                    break;
                case (char)50:
                    byValue = (byte)0x02;
                    break;
                case (char)51:
                    byValue = (byte)0x03;
                    break;
                case (char)52:
                    byValue = (byte)0x04;
                    break;
                case (char)53:
                    byValue = (byte)0x05;
                    break;
                case (char)54:
                    byValue = (byte)0x06;
                    break;
                case (char)55:
                    byValue = (byte)0x07;
                    break;
                case (char)56:
                    byValue = (byte)0x08;
                    break;
                case (char)57:
                    byValue = (byte)0x09;
                    break;
                case (char)32:
                    break;
                default:
                    byValue = 0x20;
                    break;
            }
            byValue += 128;
            return blnResult;
        }

        /// <summary>
        /// True only for 1575. The conversion uses it both to spot the incoming half of the folded
        /// pair and to give 1575 its first form before punctuation after a non-joining character.
        /// </summary>
        private bool IsSpecialCharacterAlef(char chChar)
        {
            byte byValue = 255;
            bool blnResult = false;
            switch (chChar)
            {
                case (char)1570:
                    byValue = 13;
                    break;
                case (char)1574:
                    byValue = 14;
                    break;
                case (char)1569:
                    byValue = 15;
                    break;
                case (char)1575:
                    byValue = 16;
                    blnResult = true;
                    break;
                case (char)1576:
                    byValue = 18;
                    break;
                case (char)1662:
                    byValue = 20;
                    break;
                case (char)1578:
                    byValue = 22;
                    break;
                case (char)1579:
                    byValue = 24;
                    break;
                case (char)1580:
                    byValue = 26;
                    break;
                case (char)1670:
                    byValue = 28;
                    break;
                case (char)1581:
                    byValue = 30;
                    break;
                case (char)1582:
                    byValue = 32;
                    break;
                case (char)1583:
                    byValue = 34;
                    break;
                case (char)1584:
                    byValue = 35;
                    break;
                case (char)1585:
                    byValue = 36;
                    break;
                case (char)1586:
                    byValue = 37;
                    break;
                case (char)1688:
                    byValue = 38;
                    break;
                case (char)1587:
                    byValue = 39;
                    break;
                case (char)1588:
                    byValue = 41;
                    break;
                case (char)1589:
                    byValue = 43;
                    break;
                case (char)1590:
                    byValue = 45;
                    break;
                case (char)1591:
                    byValue = 47;
                    break;
                case (char)1592:
                    byValue = 96;
                    break;
                case (char)1593:
                    byValue = 97;
                    break;
                case (char)1594:
                    byValue = 101;
                    break;
                case (char)1601:
                    byValue = 105;
                    break;
                case (char)1602:
                    byValue = 107;
                    break;
                case (char)1603:
                    byValue = 109;
                    break;
                case (char)1705:
                    byValue = 109;
                    break;
                case (char)1711:
                    byValue = 111;
                    break;
                case (char)1604:
                    byValue = 113;
                    break;
                case (char)1605:
                    byValue = 116;
                    break;
                case (char)1606:
                    byValue = 118;
                    break;
                case (char)1608:
                    byValue = 120;
                    break;
                case (char)1607:
                    byValue = 121;
                    break;
                case (char)1740:
                    byValue = 124;
                    break;
                case (char)1609:
                    byValue = 126;
                    break;
                case (char)1610:
                    byValue = 124;
                    break;
                case (char)48:
                    byValue = (byte)0x00;
                    break;
                case (char)49:
                    byValue = (byte)0x01;
                    break;
                case (char)50:
                    byValue = (byte)0x02;
                    break;
                case (char)51:
                    byValue = (byte)0x03;
                    break;
                case (char)52:
                    byValue = (byte)0x04;
                    break;
                case (char)53:
                    byValue = (byte)0x05;
                    break;
                case (char)54:
                    byValue = (byte)0x06;
                    break;
                case (char)55:
                    byValue = (byte)0x07;
                    break;
                case (char)56:
                    byValue = (byte)0x08;
                    break;
                case (char)57:
                    byValue = (byte)0x09;
                    break;
                case (char)32:
                    break;
                default:
                    byValue = 0x20;
                    break;
            }
            byValue += 128;
            return blnResult;
        }

        /// <summary>
        /// True only for 1604, the held half of a pair that the conversion folds into the single
        /// value 114.
        /// </summary>
        private bool IsSpecialCharacterLam(char chChar)
        {
            byte byValue = 255;
            bool blnResult = false;
            switch (chChar)
            {
                case (char)1570:
                    byValue = 13;
                    break;
                case (char)1574:
                    byValue = 14;
                    break;
                case (char)1569:
                    byValue = 15;
                    break;
                case (char)1575:
                    byValue = 16;
                    break;
                case (char)1576:
                    byValue = 18;
                    break;
                case (char)1662:
                    byValue = 20;
                    break;
                case (char)1578:
                    byValue = 22;
                    break;
                case (char)1579:
                    byValue = 24;
                    break;
                case (char)1580:
                    byValue = 26;
                    break;
                case (char)1670:
                    byValue = 28;
                    break;
                case (char)1581:
                    byValue = 30;
                    break;
                case (char)1582:
                    byValue = 32;
                    break;
                case (char)1583:
                    byValue = 34;
                    break;
                case (char)1584:
                    byValue = 35;
                    break;
                case (char)1585:
                    byValue = 36;
                    break;
                case (char)1586:
                    byValue = 37;
                    break;
                case (char)1688:
                    byValue = 38;
                    break;
                case (char)1587:
                    byValue = 39;
                    break;
                case (char)1588:
                    byValue = 41;
                    break;
                case (char)1589:
                    byValue = 43;
                    break;
                case (char)1590:
                    byValue = 45;
                    break;
                case (char)1591:
                    byValue = 47;
                    break;
                case (char)1592:
                    byValue = 96;
                    break;
                case (char)1593:
                    byValue = 97;
                    break;
                case (char)1594:
                    byValue = 101;
                    break;
                case (char)1601:
                    byValue = 105;
                    break;
                case (char)1602:
                    byValue = 107;
                    break;
                case (char)1603:
                    byValue = 109;
                    break;
                case (char)1705:
                    byValue = 109;
                    break;
                case (char)1711:
                    byValue = 111;
                    break;
                case (char)1604:
                    byValue = 113;
                    blnResult = true;
                    break;
                case (char)1605:
                    byValue = 116;
                    break;
                case (char)1606:
                    byValue = 118;
                    break;
                case (char)1608:
                    byValue = 120;
                    break;
                case (char)1607:
                    byValue = 121;
                    break;
                case (char)1740:
                    byValue = 124;
                    break;
                case (char)1609:
                    byValue = 126;
                    break;
                case (char)1610:
                    byValue = 124;
                    break;
                case (char)48:
                    byValue = (byte)0x00;
                    break;
                case (char)49:
                    byValue = (byte)0x01;
                    break;
                case (char)50:
                    byValue = (byte)0x02;
                    break;
                case (char)51:
                    byValue = (byte)0x03;
                    break;
                case (char)52:
                    byValue = (byte)0x04;
                    break;
                case (char)53:
                    byValue = (byte)0x05;
                    break;
                case (char)54:
                    byValue = (byte)0x06;
                    break;
                case (char)55:
                    byValue = (byte)0x07;
                    break;
                case (char)56:
                    byValue = (byte)0x08;
                    break;
                case (char)57:
                    byValue = (byte)0x09;
                    break;
                case (char)32:
                    break;
                default:
                    byValue = 0x20;
                    break;
            }
            byValue += 128;
            return blnResult;
        }
    }
}
