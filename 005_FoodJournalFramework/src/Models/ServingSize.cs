/*
 * Pairs an Amount with optional milliliter and gram weights and converts to and from a text line
 * of the form amount=ml&g or amount=g. ToString writes the same form that the string constructor
 * parses, and omits the weights when both are zero.
 */
using FoodJournal.Framework.Utils;
using System;
namespace FoodJournal.Framework.Models
{
    public class ServingSize
    {
        public Amount Amount;
        public float Milliliter;
        public float Gram;

        public bool IsValid { get { return this.Amount.IsValid; } }

        public ServingSize(Amount Amount, float? Gram)
        {
            this.Amount = Amount;
            // A null gram leaves Gram at 0, which ToString treats as no weight.
            if (Gram.HasValue)
                this.Gram = Gram.Value;
        }

        public ServingSize(Amount Amount, float Milliliter, float Gram)
        {
            this.Amount = Amount;
            this.Milliliter = Milliliter;
            this.Gram = Gram;
        }

        public ServingSize(string ServingSizeLine)
        {
            // The last '=' splits the amount from the weights, so the amount text may itself
            // contain '='. With no '=', only Amount is set and both weights stay 0.
            var over = ServingSizeLine.LastIndexOf("=");
            if (over == -1)
            {
                this.Amount = (Amount)ServingSizeLine;
                return;
            }
            string size = ServingSizeLine.Substring(over + 1);
            this.Amount = (Amount)ServingSizeLine.Substring(0, over);

            // Anything after the first space is dropped.
            var space = size.IndexOf(' ');
            if (space > -1)
                size = size.Substring(0, space);

            // TrimEnd removes every trailing matching character; for example, "250g" becomes "250"
            // and "240ml" becomes "240".
            if (size.EndsWith("g"))
                size = size.TrimEnd('g');
            if (size.EndsWith("ml"))
                size = size.TrimEnd('m', 'l');

            var amp = size.IndexOf("&");
            if (amp > -1)
            {
                // Example: "1 cup=240&250g" yields Milliliter 240 and Gram 250.
                var ss = size.Split('&');
                Milliliter = ss[0].ParseStorage(0);
                size = ss[1];
            }
            Gram = size.ParseStorage(0);
        }

        public string Weights
        {
            get
            {
                // Without a positive milliliter value, only the gram value is written.
                if (Milliliter <= 0)
                    return Gram.ToStorageString();
                return Milliliter.ToStorageString() + "&" + Gram.ToStorageString();
            }
        }

        public override string ToString()
        {
            if (!this.Amount.IsValid)
                return null;
            if (Milliliter == 0 && Gram == 0)
                return this.Amount.ToStorageString();
            return $"{this.Amount.ToStorageString()}={Weights}";
        }
    }
}
