/*
 * Keeps a price text as alternating runs of digits and other characters, so it can be scaled
 * without changing how it looks. The constructor splits the text and gathers all digits into one
 * number. Operator * multiplies that number and writes the result back into the same digit groups,
 * except that a two-digit result of a dollar price with cents becomes a cents text.
 */
namespace FoodJournal.Framework.Models
{
    using System;
    using System.Collections.Generic;
    using System.Text;

    public struct Price
    {
        /// <summary>
        /// Starts as supportcents and is cleared by any character other than a digit, whitespace,
        /// '$' or '.'.
        /// </summary>
        public bool isdollar;
        public string number;
        public string[] parts;

        /// <summary>
        /// For "$4.99" this gives parts "$", "4", "." and "99", number "499", and isdollar true.
        /// ToString joins the parts back into the input text.
        /// </summary>
        public Price(string price, bool supportcents = true)
        {
            var l = new List<string>();
            bool numeric = false;
            string current = "";
            this.number = "";
            this.isdollar = supportcents;
            for (int i = 0; i < price.Length; i++)
            {
                char c = price[i];
                bool cnum = char.IsNumber(c);

                if (numeric != cnum && current.Length > 0)
                {
                    l.Add(current);
                    current = "";
                }
                if (cnum)
                {
                    this.number += c.ToString();
                }
                if (!cnum && !char.IsWhiteSpace(c) && c != '$' && c != '.')
                {
                    this.isdollar = false;
                }
                current += c.ToString();
                numeric = cnum;
            }
            if (current.Length > 0)
            {
                l.Add(current);
            }
            this.parts = l.ToArray();
        }

        public override string ToString()
        {
            var sb = new StringBuilder(20);
            foreach (var item in parts)
            {
                sb.Append(item);
            }
            return sb.ToString();
        }

        public static Price operator *(Price value, double multiplier)
        {
            string digits = value.number;
            // All digits are read as one integer, so "$4.99" is multiplied as 499. number needs at
            // least one digit, since int.Parse fails on an empty string.
            string mult = ((int)Math.Round(int.Parse(digits) * multiplier)).ToString();

            if (value.isdollar)
            {
                // A two-digit dollar result of a price with cents is shown in cents. For example,
                // "$0.50" times 0.5 gives 25, which becomes "25¢".
                if (mult.Length == 2 && value.ToString().Contains("."))
                {
                    return new Price(mult + "¢");
                }
            }

            // The result is padded to the original digit count. A result that grows longer puts
            // its extra leading digits into the first digit group; for example, "$9.99" times 2
            // gives "$19.98".
            int extra = Math.Max(0, mult.Length - digits.Length);
            mult = new string(' ', digits.Length) + mult;
            mult = mult.Substring(mult.Length - digits.Length - extra);

            // The result has only parts set; number and isdollar keep their default values.
            Price p = default(Price);
            p.parts = new string[value.parts.Length];

            int offset = 0;
            for (int i = 0; i < value.parts.Length; i++)
            {
                // The first digit group takes its own width plus any extra digits and is trimmed,
                // becoming "0" if blank. Later groups turn padding spaces into zeros. For example,
                // "0,50" times 0.5 gives 25, which becomes "0,25".
                if (char.IsNumber(value.parts[i][0]))
                {
                    int length = value.parts[i].Length + (offset == 0 ? extra : 0);
                    string part = mult.Substring(offset, length);
                    if (offset == 0)
                    {
                        part = part.Trim();
                        if (part == "")
                        {
                            part = "0";
                        }
                    }
                    else
                    {
                        part = part.Replace(' ', '0');
                    }
                    p.parts[i] = part;
                    offset += length;
                }
                else
                {
                    p.parts[i] = value.parts[i];
                }
            }
            return p;
        }
    }
}
