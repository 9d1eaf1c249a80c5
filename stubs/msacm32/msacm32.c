/*
 * Stands in for Windows' Audio Compression Manager (Msacm32.dll) where it does not exist: only the
 * calls NAudio makes to decode MP3 (Mp3FileReader, AudioFileReader), with Debian's libmpg123 doing
 * the decoding. Built as libMsacm32.so, the name Mono's DllImport probing tries for "Msacm32.dll".
 * Structures follow Windows' layout on 64-bit: WAVEFORMATEX packed to 2 bytes, ACMSTREAMHEADER
 * with pointer-sized fields aligned. A stream handle is this file's own state; headers are copied
 * in and out by the marshaller on each call, so nothing is kept in them.
 */
#include <mpg123.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

typedef uint32_t MMRESULT;

#define MMSYSERR_NOERROR 0
#define MMSYSERR_ERROR 1
#define MMSYSERR_INVALHANDLE 5
#define MMSYSERR_NOMEM 7
#define MMSYSERR_INVALPARAM 11
#define ACMERR_NOTPOSSIBLE 512

#define WAVE_FORMAT_PCM 1
#define WAVE_FORMAT_MPEGLAYER3 0x55

#define ACM_FORMATSUGGESTF_WFORMATTAG 0x00010000u
#define ACM_FORMATSUGGESTF_NCHANNELS 0x00020000u
#define ACM_FORMATSUGGESTF_NSAMPLESPERSEC 0x00040000u
#define ACM_FORMATSUGGESTF_WBITSPERSAMPLE 0x00080000u
#define ACM_STREAMOPENF_QUERY 0x00000001u
#define ACM_STREAMCONVERTF_START 0x00000010u
#define ACMSTREAMHEADER_STATUSF_DONE 0x00010000u
#define ACMSTREAMHEADER_STATUSF_PREPARED 0x00020000u

/* Longest PCM output, in sample frames, that one byte of MPEG audio can give (MPEG-2 layer III at
   8 kbit/s and 24 kHz: 576 frames from 24 bytes), and one frame's worth of samples. */
#define MAX_FRAMES_PER_BYTE 24
#define MAX_FRAMES_PER_MP3_FRAME 1152

typedef struct {
    uint32_t cbStruct;
    uint32_t fdwStatus;
    uintptr_t dwUser;
    unsigned char *pbSrc;
    uint32_t cbSrcLength;
    uint32_t cbSrcLengthUsed;
    uintptr_t dwSrcUser;
    unsigned char *pbDst;
    uint32_t cbDstLength;
    uint32_t cbDstLengthUsed;
    uintptr_t dwDstUser;
    uint32_t dwReservedDriver[15];
} ACMSTREAMHEADER;

/* The WAVEFORMATEX fields used here, read from and written to its packed little-endian bytes. */
typedef struct {
    unsigned tag, channels, rate, bits;
} format;

typedef struct {
    mpg123_handle *decoder;
    unsigned channels;
    long rate;
    unsigned char *pending; /* decoded bytes the caller's buffer had no room for yet */
    size_t pending_length, pending_size;
} stream;

static unsigned read16(const unsigned char *p) { return p[0] | p[1] << 8; }
static unsigned long read32(const unsigned char *p) { return read16(p) | (unsigned long)read16(p + 2) << 16; }
static void write16(unsigned char *p, unsigned v) { p[0] = v & 0xff; p[1] = v >> 8 & 0xff; }
static void write32(unsigned char *p, unsigned long v) { write16(p, v & 0xffff); write16(p + 2, v >> 16); }

static format read_format(const void *wfx)
{
    const unsigned char *p = wfx;
    format f = { read16(p), read16(p + 2), read32(p + 4), read16(p + 14) };
    return f;
}

static void write_pcm_format(void *wfx, uint32_t size, unsigned channels, unsigned long rate)
{
    unsigned char *p = wfx;
    write16(p, WAVE_FORMAT_PCM);
    write16(p + 2, channels);
    write32(p + 4, rate);
    write32(p + 8, rate * channels * 2);
    write16(p + 12, channels * 2);
    write16(p + 14, 16);
    if (size >= 18)
        write16(p + 16, 0);
}

/* MP3 of one or two channels decodes to 16-bit PCM at the same rate and channel count. */
static int decodable(format src, format dst)
{
    return src.tag == WAVE_FORMAT_MPEGLAYER3 && src.channels >= 1 && src.channels <= 2 &&
           dst.tag == WAVE_FORMAT_PCM && dst.bits == 16 && dst.channels == src.channels && dst.rate == src.rate;
}

MMRESULT acmFormatSuggest(void *had, void *pwfxSrc, void *pwfxDst, uint32_t cbwfxDst, uint32_t fdwSuggest)
{
    (void)had;
    if (pwfxSrc == NULL || pwfxDst == NULL || cbwfxDst < 16)
        return MMSYSERR_INVALPARAM;
    format src = read_format(pwfxSrc), asked = read_format(pwfxDst);
    format offer = { WAVE_FORMAT_PCM, src.channels, src.rate, 16 };
    if ((fdwSuggest & ACM_FORMATSUGGESTF_WFORMATTAG) && asked.tag != offer.tag)
        return ACMERR_NOTPOSSIBLE;
    if ((fdwSuggest & ACM_FORMATSUGGESTF_NCHANNELS) && asked.channels != offer.channels)
        return ACMERR_NOTPOSSIBLE;
    if ((fdwSuggest & ACM_FORMATSUGGESTF_NSAMPLESPERSEC) && asked.rate != offer.rate)
        return ACMERR_NOTPOSSIBLE;
    if ((fdwSuggest & ACM_FORMATSUGGESTF_WBITSPERSAMPLE) && asked.bits != offer.bits)
        return ACMERR_NOTPOSSIBLE;
    if (!decodable(src, offer))
        return ACMERR_NOTPOSSIBLE;
    write_pcm_format(pwfxDst, cbwfxDst, offer.channels, offer.rate);
    return MMSYSERR_NOERROR;
}

/* Starts a fresh decode: libmpg123 fed from memory, giving 16-bit samples of the opened format. */
static int restart(stream *s)
{
    if (s->decoder != NULL)
        mpg123_delete(s->decoder);
    s->pending_length = 0;
    s->decoder = mpg123_new(NULL, NULL);
    return s->decoder != NULL &&
           mpg123_param(s->decoder, MPG123_ADD_FLAGS, MPG123_QUIET, 0) == MPG123_OK &&
           /* ACM gives every frame's samples; trimming encoder delay would shorten the output. */
           mpg123_param(s->decoder, MPG123_REMOVE_FLAGS, MPG123_GAPLESS, 0) == MPG123_OK &&
           mpg123_format_none(s->decoder) == MPG123_OK &&
           mpg123_format(s->decoder, s->rate, s->channels == 1 ? MPG123_MONO : MPG123_STEREO,
                         MPG123_ENC_SIGNED_16) == MPG123_OK &&
           mpg123_open_feed(s->decoder) == MPG123_OK;
}

static MMRESULT close_stream(stream *s)
{
    if (s == NULL)
        return MMSYSERR_INVALHANDLE;
    if (s->decoder != NULL)
        mpg123_delete(s->decoder);
    free(s->pending);
    free(s);
    return MMSYSERR_NOERROR;
}

MMRESULT acmStreamOpen(void **phas, void *had, void *pwfxSrc, void *pwfxDst, void *pwfltr,
                       uintptr_t dwCallback, uintptr_t dwInstance, uint32_t fdwOpen)
{
    (void)had; (void)dwCallback; (void)dwInstance;
    if (pwfxSrc == NULL || pwfxDst == NULL)
        return MMSYSERR_INVALPARAM;
    if (pwfltr != NULL || !decodable(read_format(pwfxSrc), read_format(pwfxDst)))
        return ACMERR_NOTPOSSIBLE;
    if (fdwOpen & ACM_STREAMOPENF_QUERY)
        return MMSYSERR_NOERROR;
    if (phas == NULL)
        return MMSYSERR_INVALPARAM;

    static int initialised = 0;
    if (!initialised && mpg123_init() != MPG123_OK)
        return MMSYSERR_NOMEM;
    initialised = 1;

    stream *s = calloc(1, sizeof *s);
    if (s == NULL)
        return MMSYSERR_NOMEM;
    format src = read_format(pwfxSrc);
    s->channels = src.channels;
    s->rate = (long)src.rate;
    if (!restart(s)) {
        close_stream(s);
        return MMSYSERR_NOMEM;
    }
    *phas = s;
    return MMSYSERR_NOERROR;
}

MMRESULT acmStreamClose(void *has, uint32_t fdwClose)
{
    (void)fdwClose;
    return close_stream(has);
}

/* PCM bytes that cbInput MP3 bytes can give, the only size NAudio asks for. A worst case, so a
   buffer of that size always holds what one call gives. */
MMRESULT acmStreamSize(void *has, uint32_t cbInput, uint32_t *pdwOutputBytes, uint32_t fdwSize)
{
    stream *s = has;
    (void)fdwSize;
    if (s == NULL)
        return MMSYSERR_INVALHANDLE;
    if (pdwOutputBytes == NULL)
        return MMSYSERR_INVALPARAM;
    uint64_t block = s->channels * 2;
    uint64_t bytes = ((uint64_t)cbInput * MAX_FRAMES_PER_BYTE + MAX_FRAMES_PER_MP3_FRAME) * block;
    if (bytes > UINT32_MAX)
        return ACMERR_NOTPOSSIBLE;
    *pdwOutputBytes = (uint32_t)bytes;
    return MMSYSERR_NOERROR;
}

MMRESULT acmStreamPrepareHeader(void *has, ACMSTREAMHEADER *pash, uint32_t fdwPrepare)
{
    (void)fdwPrepare;
    if (has == NULL)
        return MMSYSERR_INVALHANDLE;
    if (pash == NULL)
        return MMSYSERR_INVALPARAM;
    pash->fdwStatus |= ACMSTREAMHEADER_STATUSF_PREPARED;
    return MMSYSERR_NOERROR;
}

MMRESULT acmStreamUnprepareHeader(void *has, ACMSTREAMHEADER *pash, uint32_t fdwUnprepare)
{
    (void)fdwUnprepare;
    if (has == NULL)
        return MMSYSERR_INVALHANDLE;
    if (pash == NULL)
        return MMSYSERR_INVALPARAM;
    pash->fdwStatus &= ~ACMSTREAMHEADER_STATUSF_PREPARED;
    return MMSYSERR_NOERROR;
}

/* Decodes all that the fed MP3 bytes complete into the pending buffer. */
static MMRESULT decode(stream *s)
{
    for (;;) {
        if (s->pending_size - s->pending_length < 16384) {
            size_t size = s->pending_size * 2 + 16384;
            unsigned char *grown = realloc(s->pending, size);
            if (grown == NULL)
                return MMSYSERR_NOMEM;
            s->pending = grown;
            s->pending_size = size;
        }
        size_t done = 0;
        int result = mpg123_read(s->decoder, s->pending + s->pending_length,
                                 s->pending_size - s->pending_length, &done);
        s->pending_length += done;
        if (result == MPG123_NEED_MORE || result == MPG123_DONE)
            return MMSYSERR_NOERROR;
        if (result != MPG123_OK && result != MPG123_NEW_FORMAT)
            return MMSYSERR_ERROR;
    }
}

MMRESULT acmStreamConvert(void *has, ACMSTREAMHEADER *pash, uint32_t fdwConvert)
{
    stream *s = has;
    if (s == NULL)
        return MMSYSERR_INVALHANDLE;
    if (pash == NULL || !(pash->fdwStatus & ACMSTREAMHEADER_STATUSF_PREPARED))
        return MMSYSERR_INVALPARAM;
    /* START begins a new run of input, as after a seek: nothing of the old one carries over. */
    if ((fdwConvert & ACM_STREAMCONVERTF_START) && !restart(s))
        return MMSYSERR_NOMEM;

    pash->fdwStatus &= ~ACMSTREAMHEADER_STATUSF_DONE;
    if (pash->cbSrcLength > 0 && mpg123_feed(s->decoder, pash->pbSrc, pash->cbSrcLength) != MPG123_OK)
        return MMSYSERR_NOMEM;
    pash->cbSrcLengthUsed = pash->cbSrcLength;
    MMRESULT result = decode(s);
    if (result != MMSYSERR_NOERROR)
        return result;

    size_t copied = s->pending_length < pash->cbDstLength ? s->pending_length : pash->cbDstLength;
    memcpy(pash->pbDst, s->pending, copied);
    memmove(s->pending, s->pending + copied, s->pending_length - copied);
    s->pending_length -= copied;
    pash->cbDstLengthUsed = (uint32_t)copied;
    pash->fdwStatus |= ACMSTREAMHEADER_STATUSF_DONE;
    return MMSYSERR_NOERROR;
}
