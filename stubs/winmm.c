/*
 * Stand-in for winmm.dll, the Windows sound device, so that WaveSound runs under Mono.
 * It is not the real library and drives no sound card: it holds only the waveOut calls that
 * src/win32.cs declares and WaveSound calls, with win32.cs's layouts. A written buffer plays in
 * real time: it ends after its length over nAvgBytesPerSec, then the callback gets MM_WOM_DONE.
 * waveOutReset ends all that is queued at once. A device's thread plays while it has buffers
 * and ends when it has none, so that no idle thread keeps the program from ending. When the environment variable WINMM_OUT names a
 * file at waveOutOpen, the bytes of each buffer are appended to it as the buffer starts to play.
 * The callback is called without holding a lock, so it may write again.
 */
#include <errno.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define MMSYSERR_NOERROR 0
#define MMSYSERR_ALLOCATED 4
#define MMSYSERR_INVALHANDLE 5
#define MMSYSERR_NOMEM 7
#define MM_WOM_DONE 0x3BD
#define WHDR_PREPARED 0x2
#define MAX_DEVICES 64

typedef struct
{
	uint16_t wFormatTag;
	uint16_t nChannels;
	uint32_t nSamplesPerSec;
	uint32_t nAvgBytesPerSec;
	uint16_t nBlockAlign;
	uint16_t wBitsPerSample;
	uint16_t cbSize;
} WAVEFORMATEX;

typedef struct
{
	void *lpData;
	uint32_t dwBufferLength;
	uint32_t dwBytesRecorded;
	uint32_t dwUser;
	uint32_t dwFlags;
	uint32_t dwLoops;
	uint32_t lpNext;
	uint32_t reserved;
} WAVEHDR;

typedef void (*WAVEOUTPROC)(uint32_t hwo, uint32_t uMsg, uint32_t dwInstance, uint32_t dwParam1, uint32_t dwParam2);

typedef struct Buffer
{
	char *data;
	uint32_t length;
	uint32_t header;
	struct Buffer *next;
} Buffer;

typedef struct
{
	int open;
	uint32_t bytesPerSec;
	WAVEOUTPROC callback;
	uint32_t instance;
	char *out;
	int playing;
	pthread_mutex_t lock;
	pthread_cond_t wake;
	Buffer *head;
	Buffer *tail;
	unsigned long resets;
} Device;

static Device devices[MAX_DEVICES];
static pthread_mutex_t openLock = PTHREAD_MUTEX_INITIALIZER;

static Device *find(uint32_t hwo)
{
	return (hwo >= 1 && hwo <= MAX_DEVICES && devices[hwo - 1].open) ? &devices[hwo - 1] : NULL;
}

/* Hands a buffer back to the caller: called with no lock held. */
static void done(Device *d, uint32_t hwo, Buffer *b)
{
	d->callback(hwo, MM_WOM_DONE, d->instance, b->header, 0);
	free(b->data);
	free(b);
}

static void *play(void *arg)
{
	Device *d = arg;
	uint32_t hwo = (uint32_t)(d - devices) + 1;
	pthread_mutex_lock(&d->lock);
	while(d->head != NULL)
	{
		Buffer *b = d->head;
		unsigned long resets = d->resets;
		if(d->out != NULL)
		{
			FILE *f = fopen(d->out, "ab");
			if(f != NULL)
			{
				fwrite(b->data, 1, b->length, f);
				fclose(f);
			}
		}
		struct timespec end;
		clock_gettime(CLOCK_REALTIME, &end);
		long long ns = end.tv_nsec + (long long)b->length * 1000000000LL / d->bytesPerSec;
		end.tv_sec += ns / 1000000000LL;
		end.tv_nsec = ns % 1000000000LL;
		while(d->resets == resets && pthread_cond_timedwait(&d->wake, &d->lock, &end) != ETIMEDOUT)
		{
		}
		if(d->resets != resets)
		{
			continue; /* waveOutReset has handed it back already */
		}
		d->head = b->next;
		if(d->head == NULL)
		{
			d->tail = NULL;
		}
		pthread_mutex_unlock(&d->lock);
		done(d, hwo, b);
		pthread_mutex_lock(&d->lock);
	}
	d->playing = 0;
	pthread_mutex_unlock(&d->lock);
	return NULL;
}

uint32_t waveOutOpen(uint32_t *phwo, uint32_t uDeviceID, WAVEFORMATEX *pwfx, WAVEOUTPROC dwCallback, uint32_t dwCallbackInstance, uint32_t fdwOpen)
{
	(void)uDeviceID;
	(void)fdwOpen;
	pthread_mutex_lock(&openLock);
	int i = 0;
	while(i < MAX_DEVICES && devices[i].open)
	{
		i++;
	}
	if(i == MAX_DEVICES)
	{
		pthread_mutex_unlock(&openLock);
		return MMSYSERR_ALLOCATED;
	}
	Device *d = &devices[i];
	memset(d, 0, sizeof(*d));
	d->bytesPerSec = pwfx->nAvgBytesPerSec;
	d->callback = dwCallback;
	d->instance = dwCallbackInstance;
	const char *out = getenv("WINMM_OUT");
	d->out = (out != NULL && *out != '\0') ? strdup(out) : NULL;
	pthread_mutex_init(&d->lock, NULL);
	pthread_cond_init(&d->wake, NULL);
	d->open = 1;
	*phwo = (uint32_t)i + 1;
	pthread_mutex_unlock(&openLock);
	return MMSYSERR_NOERROR;
}

uint32_t waveOutPrepareHeader(uint32_t hwo, WAVEHDR *pwh, uint32_t cbwh)
{
	(void)cbwh;
	if(find(hwo) == NULL)
	{
		return MMSYSERR_INVALHANDLE;
	}
	pwh->dwFlags |= WHDR_PREPARED;
	return MMSYSERR_NOERROR;
}

uint32_t waveOutUnprepareHeader(uint32_t hwo, WAVEHDR *pwh, uint32_t cbwh)
{
	(void)cbwh;
	if(find(hwo) == NULL)
	{
		return MMSYSERR_INVALHANDLE;
	}
	pwh->dwFlags &= ~WHDR_PREPARED;
	return MMSYSERR_NOERROR;
}

uint32_t waveOutWrite(uint32_t hwo, WAVEHDR *pwh, uint32_t cbwh)
{
	(void)cbwh;
	Device *d = find(hwo);
	if(d == NULL)
	{
		return MMSYSERR_INVALHANDLE;
	}
	Buffer *b = malloc(sizeof(Buffer));
	char *data = malloc(pwh->dwBufferLength ? pwh->dwBufferLength : 1);
	if(b == NULL || data == NULL)
	{
		free(b);
		free(data);
		return MMSYSERR_NOMEM;
	}
	memcpy(data, pwh->lpData, pwh->dwBufferLength);
	b->data = data;
	b->length = pwh->dwBufferLength;
	b->header = (uint32_t)(uintptr_t)pwh;
	b->next = NULL;
	pthread_mutex_lock(&d->lock);
	if(d->tail != NULL)
	{
		d->tail->next = b;
	}
	else
	{
		d->head = b;
	}
	d->tail = b;
	pthread_cond_broadcast(&d->wake);
	pthread_t thread;
	if(!d->playing && pthread_create(&thread, NULL, play, d) == 0)
	{
		pthread_detach(thread);
		d->playing = 1;
	}
	pthread_mutex_unlock(&d->lock);
	return MMSYSERR_NOERROR;
}

uint32_t waveOutReset(uint32_t hwo)
{
	Device *d = find(hwo);
	if(d == NULL)
	{
		return MMSYSERR_INVALHANDLE;
	}
	pthread_mutex_lock(&d->lock);
	Buffer *b = d->head;
	d->head = NULL;
	d->tail = NULL;
	d->resets++;
	pthread_cond_broadcast(&d->wake);
	pthread_mutex_unlock(&d->lock);
	while(b != NULL)
	{
		Buffer *next = b->next;
		done(d, hwo, b);
		b = next;
	}
	return MMSYSERR_NOERROR;
}
