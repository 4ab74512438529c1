// Stand-in server for running NamazVaktiApp here. It replaces the outside services the program
// calls: the prayer-times API (/api/...), the OpenWeatherMap current-weather API
// (/data/2.5/weather), the update feed (/version.json) and the recitation CDN (/audio/...).
// Data comes from locations.json; prayer times are computed with the npm package `adhan`.
'use strict';

const http = require('http');
const path = require('path');
const fs = require('fs');
const { Coordinates, CalculationMethod, PrayerTimes, Madhab } = require('adhan');

const PORT = parseInt(process.env.PORT || '5087', 10);
const HOST = '127.0.0.1';

const data = JSON.parse(fs.readFileSync(path.join(__dirname, 'locations.json'), 'utf8'));
const countries = data.countries;
const cities = countries.flatMap((u) => u.cities);
const districts = cities.flatMap((s) => s.districts);

// ---------------------------------------------------------------------------
// helpers
// ---------------------------------------------------------------------------

function sendJson(res, status, body, headOnly) {
  const buf = Buffer.from(JSON.stringify(body), 'utf8');
  res.writeHead(status, {
    'Content-Type': 'application/json; charset=utf-8',
    'Content-Length': buf.length,
  });
  res.end(headOnly ? undefined : buf);
}

function notFound(res, headOnly) {
  sendJson(res, 404, { error: 'not found' }, headOnly);
}

// "İSTANBUL", "Istanbul", "istanbul", "KÖLN", "Koln" all fold to the same ASCII lowercase key.
function fold(s) {
  return String(s)
    .normalize('NFD')
    .replace(/[\u0300-\u036f]/g, '')
    .replace(/ı/g, 'i')
    .toLowerCase()
    .trim();
}

function distanceKm(lat1, lon1, lat2, lon2) {
  const r = (d) => (d * Math.PI) / 180;
  const dLat = r(lat2 - lat1);
  const dLon = r(lon2 - lon1);
  const a = Math.sin(dLat / 2) ** 2 + Math.cos(r(lat1)) * Math.cos(r(lat2)) * Math.sin(dLon / 2) ** 2;
  return 6371 * 2 * Math.asin(Math.sqrt(a));
}

function pad2(n) {
  return String(n).padStart(2, '0');
}

// ---------------------------------------------------------------------------
// prayer-times API
// ---------------------------------------------------------------------------

// "Today" is this machine's own date: the program, running here, looks up its days by it.
function today() {
  const now = new Date();
  return { y: now.getFullYear(), m: now.getMonth() + 1, d: now.getDate() };
}

function vakitler(ilce) {
  const params = CalculationMethod.Turkey();
  params.madhab = Madhab.Shafi;
  const coords = new Coordinates(ilce.lat, ilce.lon);
  const fmt = new Intl.DateTimeFormat('en-GB', { timeZone: ilce.tz, hour: '2-digit', minute: '2-digit', hourCycle: 'h23' });
  const hm = (date) => fmt.format(date);
  const t = today();
  const out = [];
  for (let i = 0; i < 30; i++) {
    const day = new Date(Date.UTC(t.y, t.m - 1, t.d + i));
    const y = day.getUTCFullYear();
    const m = day.getUTCMonth();
    const d = day.getUTCDate();
    // adhan reads the calendar day from the Date's local fields.
    const pt = new PrayerTimes(coords, new Date(y, m, d), params);
    out.push({
      MiladiTarihKisa: `${pad2(d)}.${pad2(m + 1)}.${y}`,
      Imsak: hm(pt.fajr),
      Gunes: hm(pt.sunrise),
      Ogle: hm(pt.dhuhr),
      Ikindi: hm(pt.asr),
      Aksam: hm(pt.maghrib),
      Yatsi: hm(pt.isha),
      IlceID: ilce.IlceID,
    });
  }
  return out;
}

function handleApi(res, segs, headOnly) {
  // segs: ['api', name, id?]
  const [, name, id] = segs;
  if (name === 'ulkeler' && segs.length === 2) {
    return sendJson(res, 200, countries.map((u) => ({ UlkeID: u.UlkeID, UlkeAdi: u.UlkeAdi, UlkeAdiEn: u.UlkeAdiEn })), headOnly);
  }
  if (segs.length !== 3) return notFound(res, headOnly);
  if (name === 'sehirler') {
    const u = countries.find((x) => x.UlkeID === id);
    if (!u) return notFound(res, headOnly);
    return sendJson(res, 200, u.cities.map((s) => ({ SehirID: s.SehirID, SehirAdi: s.SehirAdi, SehirAdiEn: s.SehirAdiEn })), headOnly);
  }
  if (name === 'ilceler') {
    const s = cities.find((x) => x.SehirID === id);
    if (!s) return notFound(res, headOnly);
    return sendJson(res, 200, s.districts.map((i) => ({ IlceID: i.IlceID, IlceAdi: i.IlceAdi, IlceAdiEn: i.IlceAdiEn })), headOnly);
  }
  if (name === 'vakitler') {
    const i = districts.find((x) => x.IlceID === id);
    if (!i) return notFound(res, headOnly);
    return sendJson(res, 200, vakitler(i), headOnly);
  }
  return notFound(res, headOnly);
}

// ---------------------------------------------------------------------------
// weather (OpenWeatherMap current-weather shape)
// ---------------------------------------------------------------------------

function handleWeather(res, query, headOnly) {
  let city = null;
  if (query.has('q')) {
    const key = fold(query.get('q').split(',')[0]);
    city = cities.find((s) => fold(s.SehirAdi) === key || fold(s.SehirAdiEn) === key) || null;
  } else if (query.has('lat') && query.has('lon')) {
    const lat = parseFloat(query.get('lat'));
    const lon = parseFloat(query.get('lon'));
    if (Number.isFinite(lat) && Number.isFinite(lon)) {
      let best = null;
      let bestKm = Infinity;
      for (const s of cities) {
        const km = distanceKm(lat, lon, s.lat, s.lon);
        if (km < bestKm) { best = s; bestKm = km; }
      }
      if (bestKm <= 50) city = best;
    }
  } else {
    return sendJson(res, 400, { cod: '400', message: 'Nothing to geocode' }, headOnly);
  }
  if (!city) return sendJson(res, 404, { cod: '404', message: 'city not found' }, headOnly);

  const w = city.weather;
  const lang = (query.get('lang') || 'en').toLowerCase() === 'tr' ? 'tr' : 'en';
  return sendJson(res, 200, {
    coord: { lon: city.lon, lat: city.lat },
    weather: [{ main: w.main, description: w[lang], icon: w.icon }],
    main: { temp: w.temp, feels_like: w.feels_like, humidity: w.humidity },
    name: lang === 'tr' ? city.SehirAdi : city.SehirAdiEn,
    cod: 200,
  }, headOnly);
}

// ---------------------------------------------------------------------------
// version.json
// ---------------------------------------------------------------------------

const defaultDownload = process.env.STUB_DOWNLOAD_URL || 'https://blog.fenneria.com/downloads/NamazVaktiApp-setup.exe';
let versionDoc = {
  latest: process.env.STUB_LATEST || '1.0.0',
  minSupported: process.env.STUB_MIN_SUPPORTED || '0.1.0',
  downloadUrlTr: defaultDownload,
  downloadUrlEn: defaultDownload,
  notesTr: 'Hata düzeltmeleri ve iyileştirmeler.',
  notesEn: 'Bug fixes and improvements.',
};

function handleVersionPost(req, res) {
  const chunks = [];
  req.on('data', (c) => chunks.push(c));
  req.on('end', () => {
    try {
      versionDoc = JSON.parse(Buffer.concat(chunks).toString('utf8'));
      sendJson(res, 200, versionDoc);
    } catch (e) {
      sendJson(res, 400, { error: 'invalid JSON' });
    }
  });
}

// ---------------------------------------------------------------------------
// recitation CDN
// ---------------------------------------------------------------------------

const EDITIONS = new Set(['ar.alafasy', 'ar.abdulbasitmurattal', 'ar.husary', 'ar.abdurrahmaansudais', 'ar.minshawi']);

function audioBody(edition, n) {
  const buf = Buffer.alloc(4096 + n);
  let seed = n;
  for (const ch of edition) seed = (seed * 31 + ch.charCodeAt(0)) & 0xffff;
  for (let i = 0; i < buf.length; i++) buf[i] = (seed + i * 7) & 0xff;
  buf.write('ID3', 0, 'latin1');
  return buf;
}

function handleAudio(res, segs, query, headOnly) {
  // segs: ['audio', edition, 'n.mp3']
  if (segs.length !== 3 || !EDITIONS.has(segs[1])) return notFound(res, headOnly);
  const m = /^([1-9][0-9]{0,2})\.mp3$/.exec(segs[2]);
  const n = m ? parseInt(m[1], 10) : 0;
  if (n < 1 || n > 114) return notFound(res, headOnly);
  const body = audioBody(segs[1], n);
  res.writeHead(200, { 'Content-Type': 'audio/mpeg', 'Content-Length': body.length });
  if (headOnly) return res.end();
  if (query.get('short') === '1') {
    // Declares the full length, sends half, then drops the connection.
    res.write(body.subarray(0, body.length >> 1), () => res.socket && res.socket.destroy());
    return;
  }
  res.end(body);
}

// ---------------------------------------------------------------------------
// server
// ---------------------------------------------------------------------------

const server = http.createServer((req, res) => {
  let url;
  let segs;
  try {
    url = new URL(req.url, `http://${HOST}`);
    segs = url.pathname.split('/').filter((s) => s.length > 0).map((s) => decodeURIComponent(s));
  } catch (e) {
    return notFound(res);
  }
  const isGet = req.method === 'GET';
  const isHead = req.method === 'HEAD';

  if (url.pathname === '/version.json') {
    if (req.method === 'POST') return handleVersionPost(req, res);
    if (isGet || isHead) return sendJson(res, 200, versionDoc, isHead);
    return notFound(res);
  }
  if (!isGet && !isHead) return notFound(res);
  if (segs[0] === 'api') return handleApi(res, segs, isHead);
  if (url.pathname === '/data/2.5/weather') return handleWeather(res, url.searchParams, isHead);
  if (segs[0] === 'audio') return handleAudio(res, segs, url.searchParams, isHead);
  return notFound(res, isHead);
});

server.listen(PORT, HOST, () => {
  console.log(`namazvakti-stubs listening on http://${HOST}:${PORT}/ (api/, data/2.5/weather, version.json, audio/)`);
});
