/*
 * Stand-in for the maker's native FileCoder.dll, built as libFileCoder.so, which Mono loads for it.
 * The maker's .jz format is unknown here and the web API stand-in serves its files unencoded, so
 * FileCoder_DecryptNoPwd writes the input file to the output name. It returns 0, or 1 when a file
 * cannot be opened.
 */
#include <stdint.h>
#include <stdio.h>

/* Mono hands CharSet.Unicode strings over as UTF-16; the file system wants UTF-8. */
static void utf16_to_utf8(const uint16_t *in, char *out, size_t size)
{
    size_t n = 0;
    for (; *in && n + 4 < size; in++) {
        uint32_t c = *in;
        if (c >= 0xD800 && c < 0xDC00 && in[1] >= 0xDC00 && in[1] < 0xE000) {
            c = 0x10000 + ((c - 0xD800) << 10) + (*++in - 0xDC00);
        }
        if (c < 0x80) {
            out[n++] = (char)c;
        } else if (c < 0x800) {
            out[n++] = (char)(0xC0 | c >> 6);
            out[n++] = (char)(0x80 | (c & 0x3F));
        } else if (c < 0x10000) {
            out[n++] = (char)(0xE0 | c >> 12);
            out[n++] = (char)(0x80 | (c >> 6 & 0x3F));
            out[n++] = (char)(0x80 | (c & 0x3F));
        } else {
            out[n++] = (char)(0xF0 | c >> 18);
            out[n++] = (char)(0x80 | (c >> 12 & 0x3F));
            out[n++] = (char)(0x80 | (c >> 6 & 0x3F));
            out[n++] = (char)(0x80 | (c & 0x3F));
        }
    }
    out[n] = '\0';
}

int FileCoder_DecryptNoPwd(const uint16_t *in_file, const uint16_t *out_file)
{
    char in_name[4096], out_name[4096], buffer[65536];
    size_t count;
    FILE *in, *out;

    utf16_to_utf8(in_file, in_name, sizeof in_name);
    utf16_to_utf8(out_file, out_name, sizeof out_name);
    if (!(in = fopen(in_name, "rb"))) {
        return 1;
    }
    if (!(out = fopen(out_name, "wb"))) {
        fclose(in);
        return 1;
    }
    while ((count = fread(buffer, 1, sizeof buffer, in)) > 0) {
        fwrite(buffer, 1, count, out);
    }
    fclose(in);
    fclose(out);
    return 0;
}
