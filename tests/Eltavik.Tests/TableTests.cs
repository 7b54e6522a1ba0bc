using System;
using System.IO;
using System.Linq;
using Xunit;
using static Eltavik.Tests.Harness;

namespace Eltavik.Tests
{
    /// <summary>
    /// The table files that BuildSynelTable writes for terminal 1
    /// </summary>
    public class TableTests
    {
        static readonly string Collect = Path.Combine(Folder, "Collect");

        static string[] Table(string name)
        {
            return File.ReadAllLines(Path.Combine(Collect, name + "001.Rdy"));
        }

        [Fact]
        public void ButtonRowHasOneDefaultAndFontRowsAreTwoDigits()
        {
            using (Form1 form = Start())
            {
                Terminal(buttons: 0x10001);
                Sql("insert into SYNELFONTS values (1, 65, 0, 9)");
                Sql("insert into SYNELFONTS values (1, 65, 1, 26)");
                Sql("insert into SYNELFONTS values (1, 65, 2, 16)");
                Sql("insert into SYNELFONTS values (1, 65, 3, 15)");
                new BuildSynelTable(form, "1").Build_Dir1(Collect);
                Assert.Equal("0001DPPPPPAPPPPPPPP00K0", Table("FT785")[10]);
                // 65 appears as A and 0 as 0. Font sizes 9, 26, 16 and 15 follow as two hex digits
                // each: 09, 1A, 10, 0F.
                Assert.Equal(new[] { "A", "0", "09", "1A", "10", "0F" }, Table("TP001").Skip(10).Take(6));

                // With 0x3F0 the row changes and the default letter moves.
                Sql("update SYNELTERMINALS set BTNFUNC = @p0", 0x3F0);
                new BuildSynelTable(form, "1").Build_Dir1(Collect);
                Assert.Equal("0001PDAPPPPPPPPPPPP00K0", Table("FT785")[10]);
            }
        }

        [Fact]
        public void CardNumbersAreGivenEnrolDigitsAndBalancesASign()
        {
            using (Form1 form = Start())
            {
                Terminal();
                Sql("insert into EMP values (1, 'Alexandra', 'Smithson', null, -125)");
                Sql("insert into EMP values (2, '', 'Berg', '1980-05-17', 70000)");
                // All cards end 2030-01-31 on terminal 9999 with ENROLL 1, and @p3 sets
                // CHECKFINGER; employee 3 has no EMP row.
                string insert = "insert into CARDNUMBERS (EMPNR, CARDNUMBER, FROMDATE, TODATE, CHECKFINGER, ENROLL, TERMINALID) values (@p0, @p1, @p2, '2030-01-31', @p3, 1, 9999)";
                Sql(insert, 1, "12345678", Today, 1);
                Sql(insert, 2, "123456789", Today, 1);
                Sql(insert, 2, "555", Today, 0);
                Sql(insert, 3, "777", Today, 1);
                Sql(insert, 1, "1234567890123456", Today, 1);
                new BuildSynelTable(form, "1").Build_Dir2andDir3(Collect);
                // Records sort by padded card, and the 16-digit card is left out. Missing employee
                // 3 gives birth date 010100 and employee 1's null gives 311200. The last eight
                // digits are the card padded to eight when CHECKFINGER is 1 and the card has at
                // most eight digits (777, 12345678); otherwise they are zeros (123456789 has nine
                // digits, 555 has CHECKFINGER 0).
                Assert.Equal(new[] { "000000000000555170580310130" + "00000000", "000000000000777010100310130" + "00000777",
                    "000000012345678311200310130" + "12345678", "000000123456789170580310130" + "00000000" }, Table("JD002").Skip(10));
                Assert.Equal("004", Table("VLD02")[6]);
                string[] jd005 = Table("JD005");
                // Six lines per card: card, name, two zero fields, signed balance and unsigned
                // balance. Card 777 has no employee, so its name is blank and its balance P00000.
                Assert.Equal(new[] { "000000000000777", new string(' ', 16), "000000", "000000", "P00000", "000000" }, jd005.Skip(16).Take(6));
                // Alexandra Smithson is 18 characters, more than 16, so it becomes A. Smithson.
                // Balance -125 gives M00205, since 125 = 2 * 60 + 5.
                Assert.Equal(new[] { "000000012345678", "A. Smithson     ", "000000", "000000", "M00205", "000205" }, jd005.Skip(22).Take(6));
                // Employee 2's 70000 is written as P99959, the largest value the field holds.
                Assert.Equal(new[] { "P99959", "099959" }, jd005.Skip(14).Take(2));

                // With TERMTYPE 1 the JD002 count drops to one.
                Sql("update SYNELTERMINALS set TERMTYPE = 1");
                new BuildSynelTable(form, "1").Build_Dir2andDir3(Collect);
                Assert.Equal("001", Table("JD002")[6]);
            }
        }

        [Fact]
        public void CountsAbove999AndTheSizeCap()
        {
            using (Form1 form = Start())
            {
                Terminal();
                Sql("insert into EMP values (1, 'Anna', 'Berg', '1980-05-17', 0)");
                // A single execute block inserts 3000 cards with six-digit numbers, plus 3900 cost
                // centres and 3900 projects.
                Sql("execute block (D date = @p0) as declare i int = 0; begin while (i < 3900) do begin if (i < 3000) then "
                    + "insert into CARDNUMBERS (EMPNR, CARDNUMBER, FROMDATE, TODATE, CHECKFINGER, ENROLL, TERMINALID) "
                    + "values (1, 100000 + :i, :D, :D, 0, 1, 9999); insert into COSTCENTRE values (:i, :i, 'CC', 1); "
                    + "insert into PROJECT values (:i, :i, 'PRJ', 1); i = i + 1; end end", Today);
                new BuildSynelTable(form, "1").Build_Dir2andDir3(Collect);
                // These counts exceed three digits, and the header holds a letter and two digits
                // instead.
                Assert.Equal(new[] { "45023", "N00" }, new[] { Table("VLD02")[2], Table("VLD02")[6] });
                Assert.Equal(new[] { "99983", "L56" }, new[] { Table("JD002")[2], Table("JD002")[6] });
                // Of 3000 cards, only 2856 records fit in JD002.
                Assert.Equal(2856 + 10, Table("JD002").Length);
                Assert.Equal(new[] { "99958", "B17" }, new[] { Table("JD005")[2], Table("JD005")[6] });
                Assert.Equal(new[] { "99993", "V45" }, new[] { Table("VL105")[2], Table("VL105")[6] });
                // 3845 of 3900 rows fit, so 3900 - 3845 = 55 are left out. The first record is id
                // 55, so the rows kept are the later ones.
                Assert.Equal(new[] { 3845 + 10, 3845 + 10 }, new[] { Table("VL105").Length, Table("VL106").Length });
                Assert.Equal("0000000055" + "CC".PadRight(16), Table("VL105")[10]);
            }
        }
    }
}
