/*
 * Splits a byte range into NAL units through Nalu.FindNextNalu and reads the picture size out of a
 * sequence parameter set. ReadSps walks the SPS fields in order with ExpGolomb and skips the ones
 * it does not use. Each Exp-Golomb field has a variable length, so a later field can only be found
 * after every earlier field has been read. The resulting width is scaled by the VUI aspect ratio,
 * while the height is not.
 */
using System;
using System.Collections.Generic;

namespace Dratavo.DorriRo.VideoAgent.RTSP.Implementation.MP4;

internal static class H264Parser
{
    /// <summary>
    /// Builds the list eagerly. Each unit found moves the search start to the end of its Buffer
    /// segment and shrinks length by the same amount, so Buffer offsets are absolute positions in
    /// h264. A range that is empty or holds no unit yields an empty list.
    /// </summary>
    public static IEnumerable<Nalu> ExtractNalus(byte[] h264, int offset, int length)
    {
        var nalus = new List<Nalu>();

        while (true)
        {
            var nalu = Nalu.FindNextNalu(h264, offset, length);
            if (nalu == null)
            {
                break;
            }

            nalus.Add(nalu);
            int newOffset = nalu.Buffer.Offset + nalu.Buffer.Count;
            length -= newOffset - offset;
            offset = newOffset;
        }

        return nalus;
    }

    public static void ReadSps(byte[] h264, int offset, int length, out int width, out int height)
    {
        // Expects the SPS to begin with its one-byte NAL header at offset.
        var codedBitStream = new ExpGolomb(h264, offset, length);

        codedBitStream.ReadByte(1); // NAL header

        int profileIdc = codedBitStream.ReadByte();

        codedBitStream.ReadBits(5); // Reserved Bits
        codedBitStream.SkipBits(3); // Constraint set flag

        codedBitStream.ReadByte();
        codedBitStream.SkipUeg(); // seq_parameter_set_id

        // In an H.264 SPS, only the listed values of the first byte after the header carry chroma
        // format, bit depth and scaling matrix fields. For any other value, parsing goes straight
        // on to the frame-number field.
        switch (profileIdc)
        {
            case 100:
            case 110:
            case 122:
            case 244:
            case 44:
            case 83:
            case 86:
            case 118:
            case 128:
                int chromaFormatId = codedBitStream.ReadUeg();
                if (chromaFormatId == 3)
                {
                    codedBitStream.SkipBits(1); // residual_colour_transform_flag
                }

                codedBitStream.SkipUeg(); // bit_depth_luma_minus8
                codedBitStream.SkipUeg(); // bit_depth_chroma_minus8
                codedBitStream.SkipBits(1);
                if (codedBitStream.ReadBoolean())
                {
                    // Chroma format 3 adds four more 8x8 lists. The first six lists are 4x4 with
                    // 16 coefficients, and the rest are 8x8 with 64.
                    int count = (chromaFormatId != 3) ? 8 : 12;
                    for (int i = 0; i < count; i++)
                    {
                        if (codedBitStream.ReadBoolean())
                        {
                            codedBitStream.SkipScalingList((i < 6) ? 16 : 64);
                        }
                    }
                }

                break;
        }

        codedBitStream.SkipUeg(); // log2_max_frame_num_minus_4
        int picOrderCountType = codedBitStream.ReadUeg();

        // Type 2 has no extra fields, so only types 0 and 1 read anything here.
        switch (picOrderCountType)
        {
            case 0:
                codedBitStream.ReadUeg(); // log2_max_pic_order_cnt_lsb_minus4
                break;
            case 1:
                // Skips the single flag that comes before the two signed offsets and the per-frame
                // offsets counted by numRefFrames.
                codedBitStream.SkipBits(1);
                codedBitStream.SkipEg(); //// offset_for_non_ref_pic
                codedBitStream.SkipEg(); //// offset_for_top_to_bottom_field
                int numRefFrames = codedBitStream.ReadUeg();
                for (int i = 0; i < numRefFrames; i++)
                {
                    codedBitStream.SkipEg(); // offset_for_ref_frame[i]
                }

                break;
        }

        codedBitStream.SkipUeg(); // max_num_ref_frames
        // Skips the gaps-in-frame-num flag that sits between the reference frame count and the
        // picture size.
        codedBitStream.SkipBits(1);

        int picWidthMbs = codedBitStream.ReadUeg(); // pic_width_in_mbs_minus_1
        int picHeightMapUnits = codedBitStream.ReadUeg(); // pic_height_in_map_units_minus_1

        int frameMbsOnly = codedBitStream.ReadBits(1); // frame_mbs_only_flag

        if (frameMbsOnly == 0)
        {
            codedBitStream.SkipBits(1); // mb_adaptive_frame_field_flag
        }

        int frameCropLeftOffset = 0;
        int frameCropRightOffset = 0;
        int frameCropTopOffset = 0;
        int frameCropBottomOffset = 0;
        double aspectRatio = 1.0;

        codedBitStream.SkipBits(1); // direct_8x8_inference_flag
        // The crop offsets stay 0 when the frame cropping flag is clear.
        if (codedBitStream.ReadBoolean())
        {
            frameCropLeftOffset = codedBitStream.ReadUeg();
            frameCropRightOffset = codedBitStream.ReadUeg();
            frameCropTopOffset = codedBitStream.ReadUeg();
            frameCropBottomOffset = codedBitStream.ReadUeg();
        }

        // The aspect ratio stays 1.0 when the VUI or its aspect information is absent, and also
        // for any index that is not listed.
        if (codedBitStream.ReadBoolean())
        {
            // Read VUI
            if (codedBitStream.ReadBoolean())
            {
                // aspect_ratio_info_present_flag
                int aspectRatioIdc = codedBitStream.ReadByte();
                switch (aspectRatioIdc)
                {
                    case 1:
                        aspectRatio = 1.0;
                        break;
                    case 2:
                        aspectRatio = 1.0909090909090908;
                        break;
                    case 3:
                        aspectRatio = 0.9090909090909091;
                        break;
                    case 4:
                        aspectRatio = 1.4545454545454546;
                        break;
                    case 5:
                        aspectRatio = 1.2121212121212122;
                        break;
                    case 6:
                        aspectRatio = 2.1818181818181817;
                        break;
                    case 7:
                        aspectRatio = 1.8181818181818181;
                        break;
                    case 8:
                        aspectRatio = 2.909090909090909;
                        break;
                    case 9:
                        aspectRatio = 2.4242424242424243;
                        break;
                    case 10:
                        aspectRatio = 1.6363636363636365;
                        break;
                    case 11:
                        aspectRatio = 1.3636363636363635;
                        break;
                    case 12:
                        aspectRatio = 1.9393939393939394;
                        break;
                    case 13:
                        aspectRatio = 1.6161616161616161;
                        break;
                    case 14:
                        aspectRatio = 1.3333333333333333;
                        break;
                    case 15:
                        aspectRatio = 1.5;
                        break;
                    case 16:
                        aspectRatio = 2.0;
                        break;
                    case 255:
                        {
                            // Index 255 carries an explicit width and height, each built from two
                            // bytes into a 16-bit value.
                            int sarWidth = codedBitStream.ReadByte() << 8 | codedBitStream.ReadByte();
                            int sarHeight = codedBitStream.ReadByte() << 8 | codedBitStream.ReadByte();
                            aspectRatio = sarWidth / (double)sarHeight;
                            break;
                        }
                }
            }
        }

        // Crop offsets count 2 pixels each horizontally. Example: picWidthMbs 119 with no crop and
        // ratio 1.0 gives 120 * 16 = 1920, and a coded width of 1440 with ratio 1.5 gives 2160.
        width = (int)Math.Ceiling((((picWidthMbs + 1) * 16) - (frameCropLeftOffset * 2) - (frameCropRightOffset * 2)) * aspectRatio);
        // Example: with the frame-only flag set to 1, picHeightMapUnits 67 and a bottom crop of 4,
        // the height is 68 * 16 = 1088 minus 2 * 4 = 1080. With the flag at 0, map units count
        // double and each crop unit removes 4 rows.
        height = ((2 - frameMbsOnly) * (picHeightMapUnits + 1) * 16) - ((frameMbsOnly != 0 ? 2 : 4) * (frameCropTopOffset + frameCropBottomOffset));
    }
}
