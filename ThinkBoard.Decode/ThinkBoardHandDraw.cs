/*
 * Replays recorded handwriting over a background image in WPF. Each TBDraw record carries a
 * position and a code, and a lookup table turns the code into a packed value whose nibbles pick a
 * tool, a thickness, a color and an action. Callers pass a time range or an index range.
 * DrawHandwriting cuts that slice from the record array and draws into up to three bitmaps: the
 * pen cursor for the slice's last record into one, strokes, erasures and finished shapes into a
 * second, and a preview of any shape still being dragged into an optional third. The previous
 * record, the current record, the open shape's anchor and the preview flag live in fields and
 * carry across calls, so consecutive slices join up only when drawn in order. A range whose start
 * lies after its end clears the bitmaps, resets that state and replays from the first record.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using System.Windows;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Documents;
using System.Windows.Media.Imaging;

namespace ThinkBoard.Decode
{
    /// <summary>
    /// Packed values from the table are read through four masks. 0xF000000 picks the cursor sprite
    /// cell and, for tools 7 to D, the eraser size. 0xF0000 picks the pen thickness, and 0xF00 the
    /// color and the cursor sprite row. 0xFF picks the action: 0x01 erases, 0x02 draws freehand,
    /// 0x03 to 0x08 and 0x0A are shapes, 0xFF paints the background again, and 0x00 and 0x09 draw
    /// nothing. For example, 0x1020102 gives cursor column 32, thickness 4, black and a freehand
    /// segment.
    /// </summary>
    public class ThinkBoardHandDraw : ThinkBoardData, IDisposable
    {
        #region フィールド

        //100dpiの環境でもWPFは基本96dpi相当で画像を処理したいため
        private const double DEF_DPI = 96;

        //手書き描画指示コード一覧
        public uint[] drawexTbl;

        //手書き用ストロークデータリスト
        TBDraw[] tb_pmdDraw;

        //背景画像データ
        BitmapSource backBmp;

        //背景Size
        Size backSize;

        //描画ツールのブラシ画像
        ImageBrush tb_penBrush;

        //手書き描画ストローク
        TBDrawEx dwpen;

        //直前の手書き描画コード
        TBDrawEx dwact_prev;

        //現在の手書き描画コード
        TBDrawEx dwact_current;

        //包囲線の手書き描画コードを一時保存
        TBDrawEx dw_scope;

        //AUX描画時の包囲線コードを一時保存
        TBDrawEx dwaux_current;

        //補助描画モードのフラグ
        bool auxmode;

        // Flag: Has Dispose already been called? 
        bool _disposed = false;

        #endregion

        #region  描画ロジック >>>>

        /// <summary>
        /// 手書きコードからストロークの手書きコードへの変換テーブルを作る               
        /// </summary>
        private PenModeEx[] Ex_PenDrawTable = new PenModeEx[] {

                new PenModeEx(0,     0x0),
                new PenModeEx(3,     0xFF),
                new PenModeEx(2,     0x8010001),
                new PenModeEx(2200,  0x8010000),
                new PenModeEx(200,   0x7030001),
                new PenModeEx(2201,  0x7030000),
                new PenModeEx(2100,  0xA010001),
                new PenModeEx(2110,  0xA010000),
                new PenModeEx(2101,  0x9030001),
                new PenModeEx(2111,  0x9030000),
                new PenModeEx(3100,  0xD010001),
                new PenModeEx(3200,  0xD010000),
                new PenModeEx(3101,  0xC020001),
                new PenModeEx(3201,  0xC020000),
                new PenModeEx(3102,  0xB030001),
                new PenModeEx(3202,  0xB030000),

                new PenModeEx(-501,  0x2000100),
                new PenModeEx(-9,    0x2020102),
                new PenModeEx(-10,   0x2030102),
                new PenModeEx(-11,   0x2010102),
                new PenModeEx(-601,  0x1000100),
                new PenModeEx(9,     0x1020102),
                new PenModeEx(10,    0x1030102),
                new PenModeEx(11,    0x1010102),
                new PenModeEx(181,   0x1020109),
                new PenModeEx(681,   0x102010A),
                new PenModeEx(-701,  0x4000100),
                new PenModeEx(509,   0x4020102),
                new PenModeEx(510,   0x4030102),
                new PenModeEx(511,   0x4010102),
                new PenModeEx(-181,  0x3020109),
                new PenModeEx(-681,  0x302010A),
                new PenModeEx(581,   0x5020109),
                new PenModeEx(-581,  0x502010A),
                new PenModeEx(-136,  0x6020103),
                new PenModeEx(136,   0x6020103),
                new PenModeEx(536,   0x6020103),
                new PenModeEx(-137,  0x6030103),
                new PenModeEx(137,   0x6030103),
                new PenModeEx(537,   0x6030103),
                new PenModeEx(-138,  0x6010103),
                new PenModeEx(138,   0x6010103),
                new PenModeEx(538,   0x6010103),
                new PenModeEx(956,   0x6020104),
                new PenModeEx(906,   0x6020104),
                new PenModeEx(-906,  0x6020104),
                new PenModeEx(957,   0x6030104),
                new PenModeEx(907,   0x6030104),
                new PenModeEx(-907,  0x6030104),
                new PenModeEx(958,   0x6010104),
                new PenModeEx(908,   0x6010104),
                new PenModeEx(-908,  0x6010104),
                new PenModeEx(-144,  0x6010105),
                new PenModeEx(144,   0x6010105),
                new PenModeEx(544,   0x6010105),
                new PenModeEx(-148,  0x6010107),
                new PenModeEx(148,   0x6010107),
                new PenModeEx(548,   0x6010107),
                new PenModeEx(-152,  0x6010106),
                new PenModeEx(152,   0x6010106),
                new PenModeEx(552,   0x6010106),
                new PenModeEx(-1016, 0x6020108),
                new PenModeEx(1016,  0x6020108),
                new PenModeEx(1116,  0x6020108),
                new PenModeEx(-1017, 0x6030108),
                new PenModeEx(1017,  0x6030108),
                new PenModeEx(1117,  0x6030108),
                new PenModeEx(-1018, 0x6010108),
                new PenModeEx(1018,  0x6010108),
                new PenModeEx(1118,  0x6010108),

                new PenModeEx(-502,  0x2000200),
                new PenModeEx(-1,    0x2020202),
                new PenModeEx(-4,    0x2030202),
                new PenModeEx(-5,    0x2010202),
                new PenModeEx(-602,  0x1000200),
                new PenModeEx(1,     0x1020202),
                new PenModeEx(4,     0x1030202),
                new PenModeEx(5,     0x1010202),
                new PenModeEx(179,   0x1020209),
                new PenModeEx(679,   0x102020A),
                new PenModeEx(-702,  0x4000200),
                new PenModeEx(501,   0x4020202),
                new PenModeEx(504,   0x4030202),
                new PenModeEx(505,   0x4010202),
                new PenModeEx(-179,  0x3020209),
                new PenModeEx(-679,  0x302020A),
                new PenModeEx(579,   0x5020209),
                new PenModeEx(-579,  0x502020A),
                new PenModeEx(-130,  0x6020203),
                new PenModeEx(130,   0x6020203),
                new PenModeEx(530,   0x6020203),
                new PenModeEx(-131,  0x6030203),
                new PenModeEx(131,   0x6030203),
                new PenModeEx(531,   0x6030203),
                new PenModeEx(-132,  0x6010203),
                new PenModeEx(132,   0x6010203),
                new PenModeEx(532,   0x6010203),
                new PenModeEx(950,   0x6020204),
                new PenModeEx(900,   0x6020204),
                new PenModeEx(-900,  0x6020204),
                new PenModeEx(951,   0x6030204),
                new PenModeEx(901,   0x6030204),
                new PenModeEx(-901,  0x6030204),
                new PenModeEx(952,   0x6010204),
                new PenModeEx(902,   0x6010204),
                new PenModeEx(-902,  0x6010204),
                new PenModeEx(-142,  0x6010205),
                new PenModeEx(142,   0x6010205),
                new PenModeEx(542,   0x6010205),
                new PenModeEx(-146,  0x6010207),
                new PenModeEx(146,   0x6010207),
                new PenModeEx(546,   0x6010207),
                new PenModeEx(-150,  0x6010206),
                new PenModeEx(150,   0x6010206),
                new PenModeEx(550,   0x6010206),
                new PenModeEx(-1010, 0x6020208),
                new PenModeEx(1010,  0x6020208),
                new PenModeEx(1110,  0x6020208),
                new PenModeEx(-1011, 0x6030208),
                new PenModeEx(1011,  0x6030208),
                new PenModeEx(1111,  0x6030208),
                new PenModeEx(-1012, 0x6010208),
                new PenModeEx(1012,  0x6010208),
                new PenModeEx(1112,  0x6010208),

                new PenModeEx(-503,  0x2000300),
                new PenModeEx(-6,    0x2020302),
                new PenModeEx(-7,    0x2030302),
                new PenModeEx(-8,    0x2010302),
                new PenModeEx(-603,  0x1000300),
                new PenModeEx(6,     0x1020302),
                new PenModeEx(7,     0x1030302),
                new PenModeEx(8,     0x1010302),
                new PenModeEx(180,   0x1020309),
                new PenModeEx(680,   0x102030A),
                new PenModeEx(-703,  0x4000300),
                new PenModeEx(506,   0x4020302),
                new PenModeEx(507,   0x4030302),
                new PenModeEx(508,   0x4010302),
                new PenModeEx(-180,  0x3020309),
                new PenModeEx(-680,  0x302030A),
                new PenModeEx(580,   0x5020309),
                new PenModeEx(-580,  0x502030A),
                new PenModeEx(-133,  0x6020303),
                new PenModeEx(133,   0x6020303),
                new PenModeEx(533,   0x6020303),
                new PenModeEx(-134,  0x6030303),
                new PenModeEx(134,   0x6030303),
                new PenModeEx(534,   0x6030303),
                new PenModeEx(-135,  0x6010303),
                new PenModeEx(135,   0x6010303),
                new PenModeEx(535,   0x6010303),
                new PenModeEx(953,   0x6020304),
                new PenModeEx(903,   0x6020304),
                new PenModeEx(-903,  0x6020304),
                new PenModeEx(954,   0x6030304),
                new PenModeEx(904,   0x6030304),
                new PenModeEx(-904,  0x6030304),
                new PenModeEx(955,   0x6010304),
                new PenModeEx(905,   0x6010304),
                new PenModeEx(-905,  0x6010304),
                new PenModeEx(-143,  0x6010305),
                new PenModeEx(143,   0x6010305),
                new PenModeEx(543,   0x6010305),
                new PenModeEx(-147,  0x6010307),
                new PenModeEx(147,   0x6010307),
                new PenModeEx(547,   0x6010307),
                new PenModeEx(-151,  0x6010306),
                new PenModeEx(151,   0x6010306),
                new PenModeEx(551,   0x6010306),
                new PenModeEx(-1013, 0x6020308),
                new PenModeEx(1013,  0x6020308),
                new PenModeEx(1113,  0x6020308),
                new PenModeEx(-1014, 0x6030308),
                new PenModeEx(1014,  0x6030308),
                new PenModeEx(1114,  0x6030308),
                new PenModeEx(-1015, 0x6010308),
                new PenModeEx(1015,  0x6010308),
                new PenModeEx(1115,  0x6010308),

                new PenModeEx(-504,  0x2000400),
                new PenModeEx(-12,   0x2020402),
                new PenModeEx(-13,   0x2030402),
                new PenModeEx(-14,   0x2010402),
                new PenModeEx(-604,  0x1000400),
                new PenModeEx(12,    0x1020402),
                new PenModeEx(13,    0x1030402),
                new PenModeEx(14,    0x1010402),
                new PenModeEx(182,   0x1020409),
                new PenModeEx(682,   0x102040A),
                new PenModeEx(-704,  0x4000400),
                new PenModeEx(512,   0x4020402),
                new PenModeEx(513,   0x4030402),
                new PenModeEx(514,   0x4010402),
                new PenModeEx(-182,  0x3020409),
                new PenModeEx(-682,  0x302040A),
                new PenModeEx(582,   0x5020409),
                new PenModeEx(-582,  0x502040A),
                new PenModeEx(-139,  0x6020403),
                new PenModeEx(139,   0x6020403),
                new PenModeEx(539,   0x6020403),
                new PenModeEx(-140,  0x6030403),
                new PenModeEx(140,   0x6030403),
                new PenModeEx(540,   0x6030403),
                new PenModeEx(-141,  0x6010403),
                new PenModeEx(141,   0x6010403),
                new PenModeEx(541,   0x6010403),
                new PenModeEx(959,   0x6020404),
                new PenModeEx(909,   0x6020404),
                new PenModeEx(-909,  0x6020404),
                new PenModeEx(960,   0x6030404),
                new PenModeEx(910,   0x6030404),
                new PenModeEx(-910,  0x6030404),
                new PenModeEx(961,   0x6010404),
                new PenModeEx(911,   0x6010404),
                new PenModeEx(-911,  0x6010404),
                new PenModeEx(-145,  0x6010405),
                new PenModeEx(145,   0x6010405),
                new PenModeEx(545,   0x6010405),
                new PenModeEx(-149,  0x6010407),
                new PenModeEx(149,   0x6010407),
                new PenModeEx(549,   0x6010407),
                new PenModeEx(-153,  0x6010406),
                new PenModeEx(153,   0x6010406),
                new PenModeEx(553,   0x6010406),
                new PenModeEx(-1019, 0x6020408),
                new PenModeEx(1019,  0x6020408),
                new PenModeEx(1119,  0x6020408),
                new PenModeEx(-1020, 0x6030408),
                new PenModeEx(1020,  0x6030408),
                new PenModeEx(1120,  0x6030408),
                new PenModeEx(-1021, 0x6010408),
                new PenModeEx(1021,  0x6010408),
                new PenModeEx(1121,  0x6010408),

                new PenModeEx(-505,  0x2000500),
                new PenModeEx(-18,   0x2020502),
                new PenModeEx(-19,   0x2030502),
                new PenModeEx(-20,   0x2010502),
                new PenModeEx(-605,  0x1000500),
                new PenModeEx(18,    0x1020502),
                new PenModeEx(19,    0x1030502),
                new PenModeEx(20,    0x1010502),
                new PenModeEx(184,   0x1020509),
                new PenModeEx(684,   0x102050A),
                new PenModeEx(-705,  0x4000500),
                new PenModeEx(518,   0x4020502),
                new PenModeEx(519,   0x4030502),
                new PenModeEx(520,   0x4010502),
                new PenModeEx(-184,  0x3020509),
                new PenModeEx(-684,  0x302050A),
                new PenModeEx(584,   0x5020509),
                new PenModeEx(-584,  0x502050A),
                new PenModeEx(-163,  0x6020503),
                new PenModeEx(163,   0x6020503),
                new PenModeEx(563,   0x6020503),
                new PenModeEx(-164,  0x6030503),
                new PenModeEx(164,   0x6030503),
                new PenModeEx(564,   0x6030503),
                new PenModeEx(-165,  0x6010503),
                new PenModeEx(165,   0x6010503),
                new PenModeEx(565,   0x6010503),
                new PenModeEx(965,   0x6020504),
                new PenModeEx(915,   0x6020504),
                new PenModeEx(-915,  0x6020504),
                new PenModeEx(966,   0x6030504),
                new PenModeEx(916,   0x6030504),
                new PenModeEx(-916,  0x6030504),
                new PenModeEx(967,   0x6010504),
                new PenModeEx(917,   0x6010504),
                new PenModeEx(-917,  0x6010504),
                new PenModeEx(-171,  0x6010505),
                new PenModeEx(171,   0x6010505),
                new PenModeEx(571,   0x6010505),
                new PenModeEx(-173,  0x6010507),
                new PenModeEx(173,   0x6010507),
                new PenModeEx(573,   0x6010507),
                new PenModeEx(-175,  0x6010506),
                new PenModeEx(175,   0x6010506),
                new PenModeEx(575,   0x6010506),
                new PenModeEx(-1025, 0x6020508),
                new PenModeEx(1025,  0x6020508),
                new PenModeEx(1125,  0x6020508),
                new PenModeEx(-1026, 0x6030508),
                new PenModeEx(1026,  0x6030508),
                new PenModeEx(1126,  0x6030508),
                new PenModeEx(-1027, 0x6010508),
                new PenModeEx(1027,  0x6010508),
                new PenModeEx(1127,  0x6010508),

                new PenModeEx(-506,  0x2000600),
                new PenModeEx(-15,   0x2020602),
                new PenModeEx(-16,   0x2030602),
                new PenModeEx(-17,   0x2010602),
                new PenModeEx(-606,  0x1000600),
                new PenModeEx(15,    0x1020602),
                new PenModeEx(16,    0x1030602),
                new PenModeEx(17,    0x1010602),
                new PenModeEx(183,   0x1020609),
                new PenModeEx(683,   0x102060A),
                new PenModeEx(-706,  0x4000600),
                new PenModeEx(515,   0x4020602),
                new PenModeEx(516,   0x4030602),
                new PenModeEx(517,   0x4010602),
                new PenModeEx(-183,  0x3020609),
                new PenModeEx(-683,  0x302060A),
                new PenModeEx(583,   0x5020609),
                new PenModeEx(-583,  0x502060A),
                new PenModeEx(-160,  0x6020603),
                new PenModeEx(160,   0x6020603),
                new PenModeEx(560,   0x6020603),
                new PenModeEx(-161,  0x6030603),
                new PenModeEx(161,   0x6030603),
                new PenModeEx(561,   0x6030603),
                new PenModeEx(-162,  0x6010603),
                new PenModeEx(162,   0x6010603),
                new PenModeEx(562,   0x6010603),
                new PenModeEx(962,   0x6020604),
                new PenModeEx(912,   0x6020604),
                new PenModeEx(-912,  0x6020604),
                new PenModeEx(963,   0x6030604),
                new PenModeEx(913,   0x6030604),
                new PenModeEx(-913,  0x6030604),
                new PenModeEx(964,   0x6010604),
                new PenModeEx(914,   0x6010604),
                new PenModeEx(-914,  0x6010604),
                new PenModeEx(-170,  0x6010605),
                new PenModeEx(170,   0x6010605),
                new PenModeEx(570,   0x6010605),
                new PenModeEx(-172,  0x6010607),
                new PenModeEx(172,   0x6010607),
                new PenModeEx(572,   0x6010607),
                new PenModeEx(-174,  0x6010606),
                new PenModeEx(174,   0x6010606),
                new PenModeEx(574,   0x6010606),
                new PenModeEx(-1022, 0x6020608),
                new PenModeEx(1022,  0x6020608),
                new PenModeEx(1122,  0x6020608),
                new PenModeEx(-1023, 0x6030608),
                new PenModeEx(1023,  0x6030608),
                new PenModeEx(1123,  0x6030608),
                new PenModeEx(-1024, 0x6010608),
                new PenModeEx(1024,  0x6010608),
                new PenModeEx(1124,  0x6010608),

                new PenModeEx(-507,  0x2000700),
                new PenModeEx(-21,   0x2020702),
                new PenModeEx(-22,   0x2030702),
                new PenModeEx(-23,   0x2010702),
                new PenModeEx(-607,  0x1000700),
                new PenModeEx(21,    0x1020702),
                new PenModeEx(22,    0x1030702),
                new PenModeEx(23,    0x1010702),
                new PenModeEx(185,   0x1020709),
                new PenModeEx(685,   0x102070A),
                new PenModeEx(-707,  0x4000700),
                new PenModeEx(521,   0x4020702),
                new PenModeEx(522,   0x4030702),
                new PenModeEx(523,   0x4010702),
                new PenModeEx(-185,  0x3020709),
                new PenModeEx(-685,  0x302070A),
                new PenModeEx(585,   0x5020709),
                new PenModeEx(-585,  0x502070A),
                new PenModeEx(-166,  0x6020703),
                new PenModeEx(166,   0x6020703),
                new PenModeEx(566,   0x6020703),
                new PenModeEx(-167,  0x6030703),
                new PenModeEx(167,   0x6030703),
                new PenModeEx(567,   0x6030703),
                new PenModeEx(-168,  0x6010703),
                new PenModeEx(168,   0x6010703),
                new PenModeEx(568,   0x6010703),
                new PenModeEx(968,   0x6020704),
                new PenModeEx(918,   0x6020704),
                new PenModeEx(-918,  0x6020704),
                new PenModeEx(969,   0x6030704),
                new PenModeEx(919,   0x6030704),
                new PenModeEx(-919,  0x6030704),
                new PenModeEx(970,   0x6010704),
                new PenModeEx(920,   0x6010704),
                new PenModeEx(-920,  0x6010704),
                new PenModeEx(-176,  0x6010705),
                new PenModeEx(176,   0x6010705),
                new PenModeEx(576,   0x6010705),
                new PenModeEx(-177,  0x6010707),
                new PenModeEx(177,   0x6010707),
                new PenModeEx(577,   0x6010707),
                new PenModeEx(-178,  0x6010706),
                new PenModeEx(178,   0x6010706),
                new PenModeEx(578,   0x6010706),
                new PenModeEx(-1028, 0x6020708),
                new PenModeEx(1028,  0x6020708),
                new PenModeEx(1128,  0x6020708),
                new PenModeEx(-1029, 0x6030708),
                new PenModeEx(1029,  0x6030708),
                new PenModeEx(1129,  0x6030708),
                new PenModeEx(-1030, 0x6010708),
                new PenModeEx(1030,  0x6010708),
                new PenModeEx(1130,  0x6010708),

            };

        /// <summary>
        /// 手書きオフライン表示用データ作成
        /// </summary>
        public ThinkBoardHandDraw(TBDraw[] _tbpmddraw, BitmapSource _backbmp)
        {
            // The array is kept by reference and read by position. HandwritingDrawing maps a time
            // to an index by dividing by 10, and the index overload uses positions directly.
            tb_pmdDraw = _tbpmddraw;
            // The 96 dpi copy is what DrawingErase samples and what a 0xFF reset record paints.
            // Its DIP size equals its pixel size, so record coordinates land on the matching
            // background pixels.
            backBmp = ImageDPIAdjust(_backbmp);
            // Taken from the source bitmap's pixel dimensions, which the 96 dpi copy keeps. The
            // reset branch of DrawingActLines paints the background into a rectangle of this size
            // at the origin.
            backSize = new Size(_backbmp.PixelWidth, _backbmp.PixelHeight);

            //描画ツールのブラシ画像
            using (MemoryStream ms = new MemoryStream())
            {
                // The sprite resource is saved as PNG into memory and decoded from there into a
                // WPF frame. The brush is built inside the using block, while that stream is still
                // open.
                Properties.Resources.tbp_cursors.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                tb_penBrush = new ImageBrush(new WriteableBitmap(BitmapFrame.Create(ms)));
            }
            // Absolute units make every Viewbox that DrawPenCursor assigns a rectangle in sprite
            // coordinates, such as (32, 0, 32, 32), rather than a fraction of the sprite.
            tb_penBrush.ViewboxUnits = BrushMappingMode.Absolute;

            //作成したストローク用の手書きコードテーブルを活用する
            int dwtblen = Ex_PenDrawTable.Count();
            // 4233 slots is exactly the inclusive span from the smallest code in Ex_PenDrawTable,
            // -1030, to the largest, 3202. Slots that no entry fills keep 0. Its action byte 0x00
            // draws nothing, and its tool nibble 0 makes DrawPenCursor return without a cursor.
            drawexTbl = new uint[4233];
            // Fills the flat table once per instance, so every later conversion is a single array
            // index instead of a search through Ex_PenDrawTable.
            for (int i = 0; i < dwtblen; i++)
            {
                Int16 pmdcode = Ex_PenDrawTable[i].code;
                // Every code minus PMD_MIN must fall inside 0 to 4232, or this line throws and
                // construction fails. Several codes may share one packed value, as 136, -136 and
                // 536 do. If a code were listed twice, the later entry would be kept.
                drawexTbl[pmdcode - PMD_MIN] = Ex_PenDrawTable[i].data;
            }

            // Starts with no previous record and no open shape, so the first slice drawn cannot
            // join a freehand segment or close a shape with anything left from before.
            DrawDataInitialize();
        }

        /// <summary>
        /// 手書きオフライン表示用データ作成
        /// </summary>
        public void ReSetHandDraw(TBDraw[] _tbpmddraw, BitmapSource _backbmp)
        {
            // Replaces the records and background of an existing instance. The code table and
            // cursor brush built by the constructor are kept.
            tb_pmdDraw = _tbpmddraw;
            backBmp = ImageDPIAdjust(_backbmp);
            backSize = new Size(_backbmp.PixelWidth, _backbmp.PixelHeight);

            // The stroke state is reset because a previous record or an open shape anchor would
            // refer to the old records and would otherwise be joined to the new ones.
            DrawDataInitialize();
        }

        /// <summary>
        /// DPIが100の環境でもWPF側では96dpiで画像を処理するため、96 ti 画像データに変換する                 
        /// </summary>
        BitmapSource ImageDPIAdjust(BitmapSource bkbmp)
        {
            // Copies the raw pixels out and rebuilds the bitmap with the same size, format and
            // palette, changing only the resolution to 96 dpi.
            int width = bkbmp.PixelWidth;
            int height = bkbmp.PixelHeight;

            // Bytes per row, rounded up to a whole byte. 1024 pixels at 32 bits per pixel give
            // (32768 + 7) / 8 = 4096, and 10 pixels at 1 bit per pixel give 17 / 8 = 2.
            int stride = (width * bkbmp.Format.BitsPerPixel + 7) / 8; // 1行当たりのbyte数
            byte[] pixels = new byte[stride * height];
            bkbmp.CopyPixels(pixels, stride, 0);


            // Passing the palette keeps indexed formats readable. At 96 dpi one device independent
            // unit is one pixel, which the absolute Viewbox and Viewport in DrawingErase and the
            // reset rectangle depend on.
            return BitmapSource.Create(width, height, DEF_DPI, DEF_DPI, bkbmp.Format, bkbmp.Palette, pixels, stride);
        }

        /// <summary>
        /// 手書き描画情報の初期化
        /// </summary>
        public void DrawDataInitialize()
        {
            // Each state field gets a freshly constructed TBDrawEx, the same value DrawingAuxLines
            // compares dw_scope against to decide that no shape is open. dwpen is not touched, so
            // the cursor keeps the last converted record until a new one arrives.
            dwact_prev = new TBDrawEx();
            dwact_current = new TBDrawEx();
            dw_scope = new TBDrawEx();
            dwaux_current = new TBDrawEx();
            // Only the flag is cleared here, not the auxiliary bitmap. DrawHandwriting clears that
            // bitmap itself before calling this on a backwards jump.
            auxmode = false;
        }

        #region  ストローク描画処理

        /// <summary>
        /// 手書き動画を描画する、指定時間毎に描画を行う
        /// </summary>
        /// <param name="aums">アノテーションタイムレンジ</param>
        /// <param name="penimg">ペンカーソル描画領域イメージ</param>
        /// <param name="actimg">描画ストローク領域のイメージ</param>
        /// <param name="auximg">補助線領域のイメージ</param>
        /// <param name="seeking">同期再生or頭出しフラグ</param>
        public void HandwritingDrawing(int[] aums, RenderTargetBitmap penimg, RenderTargetBitmap actimg, RenderTargetBitmap auximg = null, bool seeking = false)
        {
            // Maps the time range to record indexes at one record per 10 units, so {1500, 2000}
            // becomes {150, 200}. Integer division drops the remainder, so 1509 also gives 150.
            int[] dwidx = new int[] { aums[0] / 10, aums[1] / 10 };

            int dwcnt = tb_pmdDraw.Count();

            // Passing seeking through lets the caller suppress the auxiliary preview while it
            // jumps to a position.
            DrawHandwriting(dwidx, dwcnt, penimg, actimg, auximg, seeking);
        }

        /// <summary>
        /// 指定時間帯の手書きを描画する
        /// </summary>
        /// <param name="offset">アノテーション表示開始時間</param>
        /// <param name="num">アノテーション終了時間</param>
        /// <param name="penimg">ペンカーソル描画領域イメージ</param>
        /// <param name="actimg">描画ストローク領域のイメージ</param>
        /// <param name="auximg">補助線領域のイメージ</param>
        public void HandwritingDrawing(int offset, int num, RenderTargetBitmap penimg, RenderTargetBitmap actimg, RenderTargetBitmap auximg = null)
        {
            // The end index is offset + num, and the slice includes both ends. Offset 5 and num 3
            // therefore replay records 5 to 8, four records.
            int[] dwidx = new int[] { offset, offset + num };

            int dwcnt = tb_pmdDraw.Count();

            // This overload never sets seeking, so the auxiliary preview is drawn whenever auximg
            // is given.
            DrawHandwriting(dwidx, dwcnt, penimg, actimg, auximg);
        }

        /// <summary>
        /// 要求された手書きストロークを描画する
        /// </summary>
        /// <param name="dwidx">描画する手書きストローク配列の開始位置とストローク数</param>
        /// <param name="dwcnt">描画できる合計ストローク数</param>
        /// <param name="penimg">ペンカーソル描画領域イメージ</param>
        /// <param name="actimg">描画ストローク領域のイメージ</param>
        /// <param name="auximg">補助線領域のイメージ</param>
        private void DrawHandwriting(int[] dwidx, int dwcnt, RenderTargetBitmap penimg, RenderTargetBitmap actimg, RenderTargetBitmap auximg = null, bool seeking = false)
        {
            // A start after the end means the playback position went backwards. Strokes already in
            // the bitmaps cannot be taken out one by one, so every bitmap is cleared, the state is
            // reset and the replay restarts from record 0 up to the requested end.
            if (dwidx[0] > dwidx[1])
            {
                //値が逆の場合はIndexへ再開始
                penimg.Clear();
                actimg.Clear();
                if (auximg != null) auximg.Clear();

                DrawDataInitialize();
                dwidx[0] = 0;
                // Forcing seeking skips the auxiliary preview for this catch-up replay. Ordinary
                // forward calls draw the preview again.
                seeking = true;
            }

            // Any range whose start or end reaches the record count draws nothing, even when part
            // of it is valid: with 100 records, {90, 100} is rejected because 100 >= 100. Equal
            // ends are rejected too, so a backwards jump to 0 stops here after clearing.
            if (dwidx[0] >= dwcnt || dwidx[1] >= dwcnt || dwidx[0] == dwidx[1])
                //値不正(1件もなし or 値が不正)場合は何も描画しない
                return;

            //指定ストローク時間描画
            TBDraw[] dwcodes = tb_pmdDraw.Skip(dwidx[0]).Take((dwidx[1] - dwidx[0]) + 1).ToArray();
            // The slice takes end - start + 1 records, so both ends are included: {150, 200} gives
            // 51 records, and a record on a boundary shared by two consecutive ranges is processed
            // in both calls. The cursor and the preview use the slice's last record. The preview
            // runs after the strokes, so it sees the shape state they leave behind.
            if (dwcodes.Count() == 0)
                return;

            //ペンカーソルの描画
            DrawPenCursor(dwcodes[dwcodes.Count() - 1], penimg);

            //手書きストロークの描画
            DrawingActLines(dwcodes, actimg);

            //補助線領域の描画
            if (auximg != null && !seeking)
                DrawingAuxLines(dwcodes[dwcodes.Count() - 1], auximg);

            //手書きストローク描画完了時に描画オブジェクトをクリア
            GC.Collect();
        }

        /// <summary>
        /// ペンカーソル画像の色別切り出し位置を求める
        /// </summary>
        /// <param name="dwtype">手書き描画指示値</param>
        private int CripPenColor(uint dwtype)
        {
            // Returns the top of the sprite row for the color nibble. Rows are 32 units apart:
            // 0x200 gives 0 and 0x700 gives 192. A color nibble outside 1 to 7 returns -1.
            int y = -1;

            switch (dwtype & 0xF00)
            {
                case 0x100:
                    y = 64;
                    break;
                case 0x200:
                    y = 0;
                    break;
                case 0x300:
                    y = 32;
                    break;
                case 0x400:
                    y = 96;
                    break;
                case 0x500:
                    y = 160;
                    break;
                case 0x600:
                    y = 128;
                    break;
                case 0x700:
                    y = 192;
                    break;
            }

            return y;
        }

        /// <summary>
        /// 手書きペンカーソルを描画する
        /// </summary>
        /// <param name="penimg">ペンカーソル描画領域イメージ</param>
        public void DrawPenCursor(TBDraw dwcode, RenderTargetBitmap penimg)
        {
            // A code outside the table leaves dwpen unchanged, so the cursor is drawn again at the
            // last converted record.
            if (0 <= (dwcode.type - PMD_MIN) && (dwcode.type - PMD_MIN) < drawexTbl.Count())
            {
                //AN表示デコード用指定コードに変換する
                dwpen = new TBDrawEx(dwcode.x, dwcode.y, drawexTbl[dwcode.type - PMD_MIN]);
            }

            DrawingGroup dg = new DrawingGroup();
            DrawingVisual visual = new DrawingVisual();
            using (DrawingContext ctx = dg.Open())
            {
                //ペンカーソルの描画
                Rect viewbox = new Rect();
                // The tool nibble picks the sprite cell. Tools 1 to 6 are 32 by 32 cells with a
                // fixed column and a row from CripPenColor, so 0x4010302 gives column 64 and row
                // 32. Tools 7 to D each have one fixed cell, whatever the color.
                switch (dwpen.type & 0xF000000)
                {
                    case 0x1000000:
                        viewbox = new Rect(32, CripPenColor(dwpen.type), 32, 32);
                        break;
                    case 0x2000000:
                        viewbox = new Rect(0, CripPenColor(dwpen.type), 32, 32);
                        break;
                    case 0x3000000:
                        viewbox = new Rect(96, CripPenColor(dwpen.type), 32, 32);
                        break;
                    case 0x4000000:
                        viewbox = new Rect(64, CripPenColor(dwpen.type), 32, 32);
                        break;
                    case 0x5000000:
                        viewbox = new Rect(128, CripPenColor(dwpen.type), 32, 32);
                        break;
                    case 0x6000000:
                        viewbox = new Rect(160, CripPenColor(dwpen.type), 32, 32);
                        break;
                    case 0x7000000:
                        //ポインタ(大)
                        viewbox = new Rect(0, 224, 62, 38);
                        break;
                    case 0x8000000:
                        //ポインタ(小)
                        viewbox = new Rect(124, 224, 31, 19);
                        break;
                    case 0x9000000:
                        //消しゴム(大)
                        viewbox = new Rect(62, 224, 62, 38);
                        break;
                    case 0xA000000:
                        //消しゴム(小)
                        viewbox = new Rect(155, 224, 31, 19);
                        break;
                    case 0xB000000:
                        //ドット(大)
                        viewbox = new Rect(124, 243, 16, 16);
                        break;
                    case 0xC000000:
                        //ドット(中)
                        viewbox = new Rect(140, 243, 8, 8);
                        break;
                    case 0xD000000:
                        //ドット(小)
                        viewbox = new Rect(148, 243, 4, 4);
                        break;
                    // Returning here leaves penimg untouched. Tool 0, used by the reset record and
                    // by empty table slots, always ends here.
                    default:
                        //未使用時は何も描画しない
                        return;
                }
                // The single shared brush is retargeted on every call. The cell is drawn at its
                // own size, with its top-left corner on the record's position.
                tb_penBrush.Viewbox = viewbox;
                ctx.DrawRectangle(tb_penBrush, null, new Rect(dwpen.Point, viewbox.Size));
            }
            if (dg.Children.Count > 0)
            {
                using (DrawingContext ctx = visual.RenderOpen())
                {
                    ctx.DrawDrawing(dg);
                }
                // Render draws over whatever penimg already holds; nothing in this method clears
                // it.
                penimg.Render(visual);
            }
        }

        /// <summary>
        /// 消しゴムの描画サイズを決める
        /// </summary>
        /// <param name="type">消しゴムのサイズ</param>
        /// <returns>消しゴムのサイズ</returns>
        private Size GetEraserSize(uint type)
        {
            // Sizes match the cursor cells of tools 7 to D in DrawPenCursor. Every table entry
            // whose action is 0x01 uses one of these tools, so an erasure that comes through the
            // table always gets a size here.
            switch (type & 0xF000000)
            {
                case 0x7000000:
                    //ポインタ(大)
                    return new Size(62, 38);
                case 0x8000000:
                    //ポインタ(小)
                    return new Size(31, 19);
                case 0x9000000:
                    //消しゴム(大)
                    return new Size(62, 38);
                case 0xA000000:
                    //消しゴム(小)
                    return new Size(31, 19);
                case 0xB000000:
                    //ドット(大)
                    return new Size(16, 16);
                case 0xC000000:
                    //ドット(中)
                    return new Size(8, 8);
                case 0xD000000:
                    //ドット(小)
                    return new Size(4,4);
                default:
                    //未使用時は何も描画しない
                    return Size.Empty;
            }
        }

        /// <summary>
        /// 手書きストロークの色を決める
        /// </summary>
        /// <param name="type">手書きストローク</param>
        /// <returns></returns>
        private System.Windows.Media.Color GetBrusheColor(uint type)
        {
            // Picks the stroke color from the same nibble that CripPenColor uses for the cursor
            // row, so 0x200 gives red strokes and the cursor at row 0. Nibbles outside 1 to 7 fall
            // back to opaque black.
            switch (type & 0xF00)
            {
                case 0x100:
                    return System.Windows.Media.Color.FromArgb(255, 0, 0, 0);
                case 0x200:
                    return System.Windows.Media.Color.FromArgb(255, 255, 0, 0);
                case 0x300:
                    return System.Windows.Media.Color.FromArgb(255, 0, 0, 255);
                case 0x400:
                    return System.Windows.Media.Colors.Green;
                case 0x500:
                    return System.Windows.Media.Color.FromArgb(255, 255, 255, 255);
                case 0x600:
                    return System.Windows.Media.Color.FromArgb(255, 255, 255, 0);
                case 0x700:
                    return System.Windows.Media.Color.FromArgb(255, 255, 29, 255);
                default:
                    //未使用時は黒色とする
                    return System.Windows.Media.Color.FromArgb(255, 0, 0, 0);
            }
        }

        /// <summary>
        /// 手書きストロークの太さを決める
        /// </summary>
        /// <param name="type">手書きストローク</param>
        /// <returns></returns>
        private int GetPenThickness(uint type)
        {
            // Thickness comes from the 0xF0000 nibble, so 0x1030202 gives 8. Highlight strokes
            // multiply this by 6, and circles halve it with integer division.
            switch (type & 0xF0000)
            {
                case 0x10000:
                    return 2;
                case 0x20000:
                    return 4;
                case 0x30000:
                    return 8;
                default:
                    //未使用時はSとする
                    return 4;
            }
        }

        /// <summary>
        /// 手書きストロークを描画する
        /// </summary>
        /// <param name="aums">アノテーションタイムレンジ</param>
        /// <param name="actimg">描画ストローク領域のイメージ</param>
        public void DrawingActLines(int[] aums, RenderTargetBitmap actimg)
        {
            // Divides the times by 10 like HandwritingDrawing but has no backwards-jump branch. A
            // start after the end gives a negative Take count and an empty slice, so nothing is
            // drawn and the state is not reset.
            int[] aumsx = new int[] { aums[0] / 10, aums[1] / 10 };

            int pdnum = tb_pmdDraw.Count();

            // Same rejection rules as DrawHandwriting: an end at or past the record count, or
            // equal ends, draw nothing.
            if (aumsx[0] >= pdnum || aumsx[1] >= pdnum || aumsx[0] == aumsx[1])
                return;

            TBDraw[] dwcodes = tb_pmdDraw.Skip(aumsx[0]).Take(aumsx[1] - aumsx[0] + 1).ToArray();
            if (dwcodes.Count() == 0)
                return;

            // Strokes continue from the shared state, so consecutive calls join up only when their
            // slices follow each other in order.
            DrawingActLines(dwcodes, actimg);
        }

        /// <summary>
        /// 手書きストロークを描画する(オーバーロード)
        /// </summary>
        /// <param name="dwcodes">アノテーションタイムレンジ格納配列</param>
        /// <param name="actimg">描画ストローク領域のイメージ</param>
        public void DrawingActLines(TBDraw[] dwcodes, RenderTargetBitmap actimg)
        { 
            // All records of the slice are drawn into one group and rendered to actimg once, in
            // record order, so later records draw over earlier ones.
            DrawingGroup dg = new DrawingGroup();

            using (DrawingContext ctx = dg.Open())
            {
                //手書きストロークの描画
                foreach (TBDraw code in dwcodes)
                {
                    // A code outside the table leaves dwact_current as it was, so the record
                    // repeats the previous action and position.
                    if (0 <= (code.type - PMD_MIN) && (code.type - PMD_MIN) < drawexTbl.Count())
                    {
                        //AN表示デコード用指定コードに変換する
                        dwact_current = new TBDrawEx(code.x, code.y, drawexTbl[code.type - PMD_MIN]);
                    }

                    // The low byte selects the action. A freehand stroke or shape that spans two
                    // slices continues from the dwact_prev and dw_scope left by the previous call.
                    switch (dwact_current.type & 0xFF)
                    {
                        // An eraser that has not moved since the previous record is skipped, so a
                        // held eraser restores the background once rather than on every record.
                        case 0x01:
                            //消しゴム
                            if (dwact_prev.x != dwact_current.x || dwact_prev.y != dwact_current.y)
                                DrawingErase(ctx, dwact_current);
                            break;
                        // A segment joins the previous record to this one only when the previous
                        // record was also freehand, so the first record of a stroke draws nothing.
                        // Color and thickness come from the current record.
                        case 0x02:
                            //自由線
                            if ((dwact_prev.type & 0xFF) == 0x02)
                                DrawingFree(ctx, dwact_prev, dwact_current);
                            break;
                        // The first record of a shape run becomes the anchor. Later records of the
                        // same kind change nothing here, and the last position of the run is read
                        // from dwact_prev when it ends. The other shape cases below follow the
                        // same rule.
                        case 0x03:
                            //直線(補助線)
                            if ((dw_scope.type & 0xFF) == 0x00)
                                dw_scope = dwact_current;
                            break;
                        case 0x04:
                            //強調線(補助線)
                            if ((dw_scope.type & 0xFF) == 0x00)
                                dw_scope = dwact_current;
                            break;
                        case 0x05:
                            //点線(補助線)
                            if ((dw_scope.type & 0xFF) == 0x00)
                                dw_scope = dwact_current;
                            break;
                        case 0x06:
                            //波線(補助線)
                            if ((dw_scope.type & 0xFF) == 0x00)
                                dw_scope = dwact_current;
                            break;
                        case 0x07:
                            //二重線(補助線)
                            if ((dw_scope.type & 0xFF) == 0x00)
                                dw_scope = dwact_current;
                            break;
                        case 0x08:
                            //矩形(補助線)                           
                            if ((dw_scope.type & 0xFF) == 0x00)
                                dw_scope = dwact_current;
                            break;
                        case 0x0A:
                            //丸(補助線)
                            if ((dw_scope.type & 0xFF) == 0x00)
                                dw_scope = dwact_current;
                            break;
                        // Paints the whole background into the group at this point in record
                        // order. Where the background is opaque it covers what actimg already
                        // shows, while strokes from later records in the slice are drawn over it.
                        case 0xFF:
                            //画面リセット
                            ctx.DrawImage(backBmp, new Rect(0, 0, backSize.Width, backSize.Height));
                            break;
                        case 0x00:
                            //描画していない
                            break;
                        case 0x09:
                            //色選択
                            break;
                        default:
                            break;
                    }
                    //スコープの描画
                    if ((dw_scope.type & 0xFF) != 0x00 && (dwact_current.type & 0xFF) != (dw_scope.type & 0xFF))
                    {
                        // Shapes are drawn from the anchor to dwact_prev, the last record of the
                        // finished run.
                        switch (dw_scope.type & 0xFF)
                        {
                            case 0x03:
                                DrawingStraight(ctx, dw_scope, dwact_prev);
                                break;
                            case 0x04:
                                DrawingHighlight(ctx, dw_scope, dwact_prev);
                                break;
                            case 0x05:
                                DrawingDotted(ctx, dw_scope, dwact_prev);
                                break;
                            case 0x06:
                                DrawingWavy(ctx, dw_scope, dwact_prev);
                                break;
                            case 0x07:
                                DrawingDouble(ctx, dw_scope, dwact_prev);
                                break;
                            case 0x08:
                                DrawingRectangle(ctx, dw_scope, dwact_prev);
                                break;
                            case 0x0A:
                                DrawingCircle(ctx, dw_scope, dwact_prev);
                                break;

                        }

                        // Clearing the anchor lets the next run of any shape kind take a new
                        // anchor. A run still open when the slice ends stays in dw_scope and is
                        // closed by a later call.
                        dw_scope = new TBDrawEx();
                    }
                    // Updated after every record, including ones that draw nothing, so a freehand
                    // stroke interrupted by any other action starts again without a joining
                    // segment.
                    dwact_prev = dwact_current;
                }
            }

            // The group is empty when the slice only moved the pen or extended an open shape, and
            // then nothing is rendered.
            if (dg.Children.Count > 0)
            {
                DrawingVisual visual = new DrawingVisual();

                using (DrawingContext ctx = visual.RenderOpen())
                    ctx.DrawDrawing(dg);

                actimg.Render(visual);

            }
        }


        /// <summary>
        /// 補助線領域の描画
        /// </summary>
        /// <param name="dwcode">手書き描画指示値</param>
        /// <param name="auximg">補助線領域</param>
        public void DrawingAuxLines(TBDraw dwcode, RenderTargetBitmap auximg)
        {
            // The previous preview is cleared first, so each preview replaces the last. When no
            // shape is open there is nothing to preview. It runs after DrawingActLines, so a shape
            // closed within this slice is already reset, and its preview is taken away here.
            if (auxmode)
            {
                auximg.Clear();
                auxmode = false;
            }

            if (dw_scope.Equals(new TBDrawEx()))
                return;

            DrawingGroup dg = new DrawingGroup();
            DrawingVisual visual = new DrawingVisual();
            using (DrawingContext ctx = dg.Open())
            {
                //カレントの手書きストロークを読み込む
                if (0 <= (dwcode.type - PMD_MIN) && (dwcode.type - PMD_MIN) < drawexTbl.Count())
                {
                    //AN表示デコード用指定コードに変換する
                    dwaux_current = new TBDrawEx(dwcode.x, dwcode.y, drawexTbl[dwcode.type - PMD_MIN]);
                }

                // A code outside the table leaves dwaux_current unchanged. While a shape is open
                // and the last record's code is in the table, that record has the anchor's action,
                // because DrawingActLines would otherwise have closed it. The preview is therefore
                // the same shape kind, drawn from the anchor to the current position.
                switch (dwaux_current.type & 0xFF)
                {
                    case 0x03:
                        //直線(補助線)
                        DrawingStraight(ctx, dw_scope, dwaux_current);
                        // Marks auximg as holding a preview, so the next call clears it before
                        // drawing the next one.
                        auxmode = true;
                        break;
                    case 0x04:
                        //強調線(補助線)
                        DrawingHighlight(ctx, dw_scope, dwaux_current);
                        auxmode = true;
                        break;
                    case 0x05:
                        //点線(補助線)
                        DrawingDotted(ctx, dw_scope, dwaux_current);
                        auxmode = true;
                        break;
                    case 0x06:
                        //波線(補助線)
                        DrawingWavy(ctx, dw_scope, dwaux_current);
                        auxmode = true;
                        break;
                    case 0x07:
                        //二重線(補助線)
                        DrawingDouble(ctx, dw_scope, dwaux_current);
                        auxmode = true;
                        break;
                    case 0x08:
                        //矩形(補助線)
                        DrawingRectangle(ctx, dw_scope, dwaux_current);
                        auxmode = true;
                        break;
                    case 0x0A:
                        //丸(補助線)
                        DrawingCircle(ctx, dw_scope, dwaux_current);
                        auxmode = true;
                        break;
                    case 0x00:
                        //描画していない
                        break;
                    case 0x01:
                        //消しゴム
                        break;
                    case 0x02:
                        //自由線
                        break;
                    case 0x09:
                        //色選択
                        break;
                    case 0xFF:
                        //画面リセット
                        break;
                }
            }

            if (dg.Children.Count > 0)
            {
                using (DrawingContext ctx = visual.RenderOpen())
                {
                    ctx.DrawDrawing(dg);
                }
                // The previous preview was cleared at the top, so at most one preview shows at a
                // time.
                auximg.Render(visual);
            }
        }
        /// <summary>
        /// Restores the background under the eraser. The brush's Viewbox and Viewport are the same
        /// absolute rectangle at the eraser position, so the background pixels there are painted
        /// back in place. An eraser record at (100, 50) with tool 9 copies the 62 by 38 block
        /// starting at background pixel (100, 50).
        /// </summary>
        private void DrawingErase(DrawingContext dc, TBDrawEx dwex)
        {
            ImageBrush backgroundBrush = new ImageBrush(backBmp);
            backgroundBrush.ViewboxUnits = BrushMappingMode.Absolute;
            backgroundBrush.ViewportUnits = BrushMappingMode.Absolute;

            Rect view = new Rect(dwex.Point, GetEraserSize(dwex.type));
            backgroundBrush.Viewbox = view;
            backgroundBrush.Viewport = view;
            dc.DrawRectangle(backgroundBrush, null, new Rect(dwex.Point, view.Size));
        }
        /// <summary>
        /// Draws one freehand segment from the previous point to the current one. Round caps let
        /// consecutive segments of a stroke meet without gaps at the joints.
        /// </summary>
        private void DrawingFree(DrawingContext dc, TBDrawEx dwstart, TBDrawEx dwend)
        {
            System.Windows.Media.Pen pen = new System.Windows.Media.Pen(new System.Windows.Media.SolidColorBrush(GetBrusheColor(dwend.type)), GetPenThickness(dwend.type));
            pen.StartLineCap = PenLineCap.Round;
            pen.EndLineCap = PenLineCap.Round;
            dc.DrawLine(pen, dwstart.Point, dwend.Point);
        }
        /// <summary>
        /// Draws the same round-capped line as DrawingFree, from a shape's anchor to its last
        /// point, with color and thickness from that last record.
        /// </summary>
        private void DrawingStraight(DrawingContext dc, TBDrawEx dwstart, TBDrawEx dwend)
        {
            System.Windows.Media.Pen pen = new System.Windows.Media.Pen(new System.Windows.Media.SolidColorBrush(GetBrusheColor(dwend.type)), GetPenThickness(dwend.type));
            pen.StartLineCap = PenLineCap.Round;
            pen.EndLineCap = PenLineCap.Round;
            dc.DrawLine(pen, dwstart.Point, dwend.Point);
        }
        /// <summary>
        /// A translucent marker stroke at 30% opacity and six times the pen thickness, with square
        /// caps. Thickness 4 gives a band 24 wide that extends 12 past each end.
        /// </summary>
        private void DrawingHighlight(DrawingContext dc, TBDrawEx dwstart, TBDrawEx dwend)
        {
            System.Windows.Media.Pen pen = new System.Windows.Media.Pen(new System.Windows.Media.SolidColorBrush(GetBrusheColor(dwend.type)) { Opacity = 0.3 }, GetPenThickness(dwend.type) * 6);
            pen.StartLineCap = PenLineCap.Square;
            pen.EndLineCap = PenLineCap.Square;
            dc.DrawLine(pen, dwstart.Point, dwend.Point);
        }
        /// <summary>
        /// Uses the Dash pattern, scaled by the pen thickness, with the default flat caps.
        /// </summary>
        private void DrawingDotted(DrawingContext dc, TBDrawEx dwstart, TBDrawEx dwend)
        {
            System.Windows.Media.Pen pen = new System.Windows.Media.Pen(new System.Windows.Media.SolidColorBrush(GetBrusheColor(dwend.type)), GetPenThickness(dwend.type));
            pen.DashStyle = DashStyles.Dash;
            dc.DrawLine(pen, dwstart.Point, dwend.Point);
        }
        /// <summary>
        /// Draws a wave of cubic Bezier segments, each covering 10 units and bulging 5 to either
        /// side. Horizontal and vertical lines are built along their axis from the smaller
        /// coordinate. Any other line is built vertically around the midpoint of the two points and
        /// then rotated onto the line.
        /// </summary>
        private void DrawingWavy(DrawingContext dc, TBDrawEx dwstart, TBDrawEx dwend)
        {
            //PenとPathの設定をする(Brushによって色を、PenThicknessによって太さを)
            Pen pen = new Pen(new SolidColorBrush(GetBrusheColor(dwend.type)), GetPenThickness(dwend.type));
            pen.StartLineCap = PenLineCap.Round;
            pen.EndLineCap = PenLineCap.Round;
            PathGeometry pg = new PathGeometry();
            PathFigure pf;
            List<BezierSegment> bzs = new List<BezierSegment>();

            //PathGeometryを書くためにBezierSegmentを作成
            if (dwstart.y == dwend.y)
            {
                //X軸で直線が引かれているとき
                double len_X = Math.Abs(dwstart.x - dwend.x);
                double start_X = Math.Min(dwstart.x, dwend.x);
                //始点から視点までをかんがえて10ずつ動かす
                for (int i = 0; i < len_X; i += 10)
                {
                    // Each segment starts where the previous one ended, with control points 5 to
                    // one side and 5 to the other, one wave per 10 units. The loop runs while i is
                    // below the length, so a length of 25 gives i = 0, 10, 20 and three segments
                    // covering 30 units from the left end.
                    BezierSegment bz = new BezierSegment(new Point(start_X + i + 2.5, dwstart.y + 5), new Point(start_X + i + 7.5, dwstart.y - 5), new Point(start_X + i + 10, dwstart.y), true);
                    bzs.Add(bz);
                }
                // Equal start and end points give a length of 0 and no segments, so nothing is
                // drawn.
                if (bzs.Count == 0)
                    return;
                // The open, unfilled figure starts at the smaller x on the start point's y.
                pf = new PathFigure(new Point(start_X, dwstart.y), bzs.ToArray(), false);
                pg.Figures.Add(pf);
            }
            else if (dwstart.x == dwend.x)
            {
                //Y軸で直線が引かれているとき
                double len_Y = Math.Abs(dwstart.y - dwend.y);
                double start_Y = Math.Min(dwstart.y, dwend.y);
                //始点から終点までを考えて10ずつ動かす
                for (int i = 0; i < len_Y; i += 10)
                {
                    // The same wave with the axes swapped, running down from the smaller y.
                    BezierSegment bz = new BezierSegment(new Point(dwstart.x + 5, start_Y + i + 2.5), new Point(dwstart.x - 5, start_Y + i + 7.5), new Point(dwstart.x, start_Y + i + 10), true);
                    bzs.Add(bz);
                }
                if (bzs.Count == 0)
                    return;
                pf = new PathFigure(new Point(dwstart.x, start_Y), bzs.ToArray(), false);
                pg.Figures.Add(pf);
            }
            else
            {
                //その他のとき
                //絶対値を求める
                int sa_X = Math.Abs(dwstart.x - dwend.x);
                // For a slanted line, d is the distance between the points. The wave is first laid
                // out as a vertical run of length d centred on the midpoint of the two points:
                // start_X is the midpoint x, and start_Y sits (d - sa_Y) / 2 above the smaller y.
                int sa_Y = Math.Abs(dwstart.y - dwend.y);
                //三平方の定理
                double d = (float)Math.Sqrt(Math.Pow(sa_X, 2) + Math.Pow(sa_Y, 2));
                //測定点を出し、始点とする
                double start_X = Math.Min(dwstart.x, dwend.x) + sa_X / 2;
                // From (0, 0) to (30, 40): sa_X is 30, sa_Y is 40, d is 50, start_X is 15 and
                // start_Y is -5. The loop builds five segments from y -5 to 45, around the
                // midpoint (15, 20).
                double start_Y = Math.Min(dwstart.y, dwend.y) - (d - sa_Y) / 2;
                //描く線の長さを求め、10ずつ動かしてルートを作る
                for (int i = 0; i < d; i += 10)
                {
                    //上記の始点から始めるように設定
                    BezierSegment bz = new BezierSegment(new Point(start_X + 5, start_Y + i + 2.5), new Point(start_X - 5, start_Y + i + 7.5), new Point(start_X, start_Y + i + 10), true);
                    bzs.Add(bz);
                }
                if (bzs.Count == 0)
                    return;

                //ここから角度を求める
                double angle = 0;
                // The vertical run is rotated by 90 plus the line's angle when the points rise or
                // fall together, or by 90 minus it otherwise, which turns it parallel to the line.
                // From (0, 0) to (30, 40) this gives 90 + 53.13 = 143.13 degrees.
                if ((dwend.x > dwstart.x && dwend.y > dwstart.y) || (dwend.x < dwstart.x && dwend.y < dwstart.y))
                {
                    angle = 90 + Math.Atan2(sa_Y, sa_X) * 180 / Math.PI;
                }
                else
                {
                    angle = 90 - Math.Atan2(sa_Y, sa_X) * 180 / Math.PI;
                }
                //角度を求めたところまでの線をGeometryに入れる準備             
                pf = new PathFigure(new Point(start_X, start_Y), bzs.ToArray(), false);
                // The rotation set below turns about start_Y + d / 2, the midpoint of the vertical
                // run and of the two points, so the wave stays centred on the line.
                pg.Figures.Add(pf);
                //求めた角度分回転させてGeometryに治す
                pg.Transform = new RotateTransform(angle, start_X, start_Y + d / 2);
            }
            //引いた線から描画指示値から求めた色と太さを引いていく
            dc.DrawGeometry(null, pen, pg);
        }

        private void DrawingDouble(DrawingContext dc, TBDrawEx dwstart, TBDrawEx dwend)
        {
            System.Windows.Media.Pen pen = new System.Windows.Media.Pen(new System.Windows.Media.SolidColorBrush(GetBrusheColor(dwend.type)), GetPenThickness(dwend.type));
            if (dwstart.y == dwend.y)
            {
                dc.DrawLine(pen, new Point(dwstart.x, dwstart.y - 2), new Point(dwend.x, dwstart.y - 2));
                dc.DrawLine(pen, new Point(dwstart.x, dwstart.y + 2), new Point(dwend.x, dwstart.y + 2));
            }
            else if (dwstart.x == dwend.x)
            {
                dc.DrawLine(pen, new Point(dwstart.x - 2, dwstart.y), new Point(dwstart.x - 2, dwend.y));
                dc.DrawLine(pen, new Point(dwstart.x + 2, dwstart.y), new Point(dwstart.x + 2, dwend.y));
            }
            else if ((dwstart.x < dwend.x && dwstart.y < dwend.y) || (dwstart.x > dwend.x && dwstart.y > dwend.y))
            {
                dc.DrawLine(pen, new Point(dwstart.x - 2, dwstart.y + 2), new Point(dwend.x - 2, dwend.y + 2));
                dc.DrawLine(pen, new Point(dwstart.x + 2, dwstart.y - 2), new Point(dwend.x + 2, dwend.y - 2));
            }
            else
            {
                dc.DrawLine(pen, new Point(dwstart.x - 2, dwstart.y - 2), new Point(dwend.x - 2, dwend.y - 2));
                dc.DrawLine(pen, new Point(dwstart.x + 2, dwstart.y + 2), new Point(dwend.x + 2, dwend.y + 2));
            }
        }

        /// <summary>
        /// A Rect built from two corners accepts them in any order, so dragging from any corner
        /// gives the same outline.
        /// </summary>
        private void DrawingRectangle(DrawingContext dc, TBDrawEx dwstart, TBDrawEx dwend)
        {
            System.Windows.Media.Pen pen = new System.Windows.Media.Pen(new System.Windows.Media.SolidColorBrush(GetBrusheColor(dwend.type)), GetPenThickness(dwend.type));
            dc.DrawRectangle(null, pen, new Rect(dwstart.Point, dwend.Point));
        }

        /// <summary>
        /// Draws an outline centred on the anchor, with the pen half as thick by integer division
        /// (4 becomes 2). When one axis differs by less than 20, a true circle is drawn with the
        /// other axis's distance as its radius.
        /// </summary>
        private void DrawingCircle(DrawingContext dc, TBDrawEx dwstart, TBDrawEx dwend)
        {
            System.Windows.Media.Pen pen = new System.Windows.Media.Pen(new System.Windows.Media.SolidColorBrush(GetBrusheColor(dwend.type)), GetPenThickness(dwend.type) / 2);
            // Anchor (100, 100) and end (150, 110): the y difference of 10 is below 20, so a
            // circle of radius 50 is drawn. With end (150, 160) neither test holds, and the
            // ellipse has radii 50 and 60.
            if (Math.Abs(dwstart.y - dwend.y) < 20)
            {
                double r = Math.Abs(dwstart.x - dwend.x);
                dc.DrawEllipse(null, pen, dwstart.Point, r, r);
            }
            else if (Math.Abs(dwstart.x - dwend.x) < 20)
            {
                double r = Math.Abs(dwstart.y - dwend.y);
                dc.DrawEllipse(null, pen, dwstart.Point, r, r);
            }
            else
                dc.DrawEllipse(null, pen, dwstart.Point, Math.Abs(dwstart.x - dwend.x), Math.Abs(dwstart.y - dwend.y));
        }

        #endregion

        #region IDisposable メンバー

        /// <summary>
        /// Drops the references to the records, tables, background and brush and resets the stroke
        /// state, so drawing calls after this find those fields null. A second call does nothing
        /// because of _disposed.
        /// </summary>
        public void Dispose()
        {

            if (!_disposed)
            {
                drawexTbl = null;
                tb_pmdDraw = null;
                backBmp = null;
                tb_penBrush = null;

                dwpen = new TBDrawEx();
                dwact_prev = new TBDrawEx();
                dwact_current = new TBDrawEx();
                dw_scope = new TBDrawEx();
                dwaux_current = new TBDrawEx();

                GC.SuppressFinalize(this);
                _disposed = true;


            }
        }

        #endregion

        #endregion
    }
}
