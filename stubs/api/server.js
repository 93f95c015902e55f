// Stand-in for the community web API (the endpoints the core server's services call)
// and the live map socket.io server (namespace /livemap, path /socket/).
// Usage: node stubs/api/server.js [path/to/seed.json]
// Listens on 127.0.0.1:5000; data lives in memory, seeded from the JSON file (never written back).
'use strict';

const fs = require('fs');
const path = require('path');
const http = require('http');
const { Server } = require('socket.io');

const HOST = '127.0.0.1';
const PORT = 5000;

const seedPath = path.resolve(process.argv[2] || path.join(__dirname, 'seed.json'));
const seed = JSON.parse(fs.readFileSync(seedPath, 'utf8'));

const apiKey = String(seed.apiKey || '');
const aop = seed.aop || {};
const db = {
  departments: seed.departments || [],
  users: seed.users || [],
  characters: seed.characters || [],
  licenses: seed.licenses || [],
  vehicles: seed.vehicles || [],
  accounts: seed.bankAccounts || [],
  propertyTypes: seed.propertyTypes || [],
  addresses: seed.addresses || [],
  properties: seed.properties || [],
  ownerships: seed.ownerships || [],
  patrolLogs: [],
};

// ---------- helpers ----------

const nextId = (list, key) => list.reduce((m, x) => Math.max(m, Number(x[key]) || 0), 0) + 1;
const byId = (list, key, id) => list.find((x) => Number(x[key]) === Number(id));
const removeWhere = (list, pred) => {
  for (let i = list.length - 1; i >= 0; i--) if (pred(list[i])) list.splice(i, 1);
};

// Case-insensitive property lookup in a request body; `undefined` when absent.
function field(body, name) {
  if (!body || typeof body !== 'object') return undefined;
  const key = Object.keys(body).find((k) => k.toLowerCase() === name.toLowerCase());
  return key === undefined ? undefined : body[key];
}

function isoDate(value) {
  if (value === null || value === undefined || value === '') return null;
  const d = new Date(value);
  if (isNaN(d.getTime())) return null;
  return d.toISOString().replace(/\.\d{3}Z$/, 'Z');
}

const roundMoney = (n) => Number(n.toFixed(6));
const plateKey = (p) => String(p || '').trim().toUpperCase();
const stripPrefix = (v) => String(v || '').trim().replace(/^(steam|discord):/i, '').toLowerCase();

// ---------- model views (PascalCase, as the C# models) ----------

function departmentView(id) {
  const d = byId(db.departments, 'DepartmentId', id);
  return d ? { DepartmentId: d.DepartmentId, Name: d.Name, ShortName: d.ShortName, Type: d.Type, IsInGame: !!d.IsInGame } : null;
}

function licenseView(l) {
  return {
    LicenseId: l.LicenseId, CharacterId: l.CharacterId, LicenseType: l.LicenseType, DisplayId: l.DisplayId,
    IssuedAt: isoDate(l.IssuedAt), ExpiresAt: isoDate(l.ExpiresAt),
    RevokedDate: isoDate(l.RevokedDate), SuspendedUntilDate: isoDate(l.SuspendedUntilDate),
  };
}

function vehicleView(v) {
  return {
    VehicleId: v.VehicleId, OwnerId: v.OwnerId, Plate: v.Plate, VehicleModel: v.VehicleModel,
    Colour: v.Colour, StolenFromDate: isoDate(v.StolenFromDate),
  };
}

function characterView(c) {
  return {
    CharacterId: c.CharacterId, UserId: c.UserId, DepartmentId: c.DepartmentId,
    Department: departmentView(c.DepartmentId),
    FirstName: c.FirstName, LastName: c.LastName, Gender: c.Gender,
    DateOfBirth: isoDate(c.DateOfBirth), CashOnHand: Number(c.CashOnHand) || 0,
    Licenses: db.licenses.filter((l) => l.CharacterId === c.CharacterId).map(licenseView),
    Vehicles: db.vehicles.filter((v) => v.OwnerId === c.CharacterId).map(vehicleView),
  };
}

function userView(u) {
  return {
    UserId: u.UserId, Name: u.Name, WebsiteId: u.WebsiteId === undefined ? null : u.WebsiteId,
    UserDepartments: (u.UserDepartments || []).map((ud) => ({
      UserId: u.UserId, DepartmentId: ud.DepartmentId, Department: departmentView(ud.DepartmentId),
      IsPrimary: !!ud.IsPrimary, Identifier: ud.Identifier,
      Rank: ud.Rank ? { RankId: ud.Rank.RankId, DepartmentId: ud.DepartmentId, RankName: ud.Rank.RankName, Salary: Number(ud.Rank.Salary) || 0 } : null,
    })),
    Characters: db.characters.filter((c) => c.UserId === u.UserId).map(characterView),
  };
}

const accountView = (a) => ({
  BankAccountId: a.BankAccountId, CharacterId: a.CharacterId, AccountName: a.AccountName,
  FinancialInstitution: a.FinancialInstitution, Balance: Number(a.Balance) || 0,
});
const coordView = (p) => (p ? { X: Number(p.X) || 0, Y: Number(p.Y) || 0, Z: Number(p.Z) || 0 } : null);
const addressView = (a) => ({ AddressId: a.AddressId, AddressDescription: a.AddressDescription, Coordinate: coordView(a.Coordinate) });

function propertyView(p) {
  const t = byId(db.propertyTypes, 'PropertyTypeId', p.PropertyTypeId);
  return {
    PropertyId: p.PropertyId, AddressId: p.AddressId, PropertyName: p.PropertyName, PropertyPrice: Number(p.PropertyPrice) || 0,
    PropertyType: t ? { PropertyTypeId: t.PropertyTypeId, PropertyTypeName: t.PropertyTypeName } : null,
    Coordinate: coordView(p.Coordinate), Entryways: (p.Entryways || []).map(coordView),
    PropertyHasIPL: !!p.PropertyHasIPL, PropertyIPL: p.PropertyIPL === undefined ? null : p.PropertyIPL,
  };
}

function ownershipView(o) {
  const c = byId(db.characters, 'CharacterId', o.CharacterId);
  const p = byId(db.properties, 'PropertyId', o.PropertyId);
  return {
    CharacterPropertyId: o.CharacterPropertyId, CharacterId: o.CharacterId, PropertyId: o.PropertyId,
    Character: c ? characterView(c) : null, Property: p ? propertyView(p) : null,
  };
}

// ---------- routes ----------
// Each handler gets ({ params, query, body }) and returns [status, payload]:
// payload undefined -> empty body; string/number -> plain text; otherwise JSON.

const NOT_FOUND = [404];
const routes = [];
const route = (method, pattern, handler) => {
  const names = [];
  const rx = new RegExp('^' + pattern.replace(/\{(\w+)\}/g, (_, n) => (names.push(n), '([^/]+)')) + '/?$');
  routes.push({ method, rx, names, handler });
};

// users
route('GET', 'users/getWhitelistStateByIdentifier', ({ query }) => {
  const wanted = [query.get('steam'), query.get('discord')].filter((v) => v && v.trim()).map(stripPrefix);
  const user = db.users.find((u) => (u.Identifiers || []).some((id) => wanted.includes(stripPrefix(id))));
  return user ? [200, userView(user)] : NOT_FOUND;
});

// characters
route('GET', 'character/getUserCharacters/{userId}', ({ params }) =>
  [200, db.characters.filter((c) => c.UserId === Number(params.userId)).map(characterView)]);

function applyCharacterFields(c, body) {
  const dept = field(body, 'departmentId');
  if (dept !== undefined) c.DepartmentId = Number(dept);
  const dob = field(body, 'dob');
  if (dob !== undefined) c.DateOfBirth = isoDate(dob);
  for (const [k, prop] of [['firstName', 'FirstName'], ['lastName', 'LastName'], ['gender', 'Gender']]) {
    const v = field(body, k);
    if (v !== undefined) c[prop] = v;
  }
}

route('POST', 'character/create', ({ body }) => {
  const userId = Number(field(body, 'userId'));
  if (!byId(db.users, 'UserId', userId)) return NOT_FOUND;
  const c = { CharacterId: nextId(db.characters, 'CharacterId'), UserId: userId, CashOnHand: Number(field(body, 'money')) || 0 };
  applyCharacterFields(c, body);
  if (!c.FirstName || !c.LastName || !departmentView(c.DepartmentId)) return [400];
  db.characters.push(c);
  return [200, characterView(c)];
});

route('PUT', 'character/update/{id}', ({ params, body }) => {
  const c = byId(db.characters, 'CharacterId', params.id);
  if (!c) return NOT_FOUND;
  const copy = { ...c };
  applyCharacterFields(copy, body);
  if (!copy.FirstName || !copy.LastName || !departmentView(copy.DepartmentId)) return [400];
  Object.assign(c, copy);
  return [200, characterView(c)];
});

route('DELETE', 'character/delete/{id}', ({ params }) => {
  const id = Number(params.id);
  removeWhere(db.characters, (c) => c.CharacterId === id);
  removeWhere(db.licenses, (l) => l.CharacterId === id);
  removeWhere(db.vehicles, (v) => v.OwnerId === id);
  removeWhere(db.accounts, (a) => a.CharacterId === id);
  removeWhere(db.ownerships, (o) => o.CharacterId === id);
  return [204];
});

route('POST', 'character/license', ({ body }) => {
  const c = byId(db.characters, 'CharacterId', field(body, 'characterId'));
  if (!c) return NOT_FOUND;
  const now = new Date();
  const expires = new Date(now);
  expires.setUTCFullYear(expires.getUTCFullYear() + 4);
  const id = nextId(db.licenses, 'LicenseId');
  const l = {
    LicenseId: id, CharacterId: c.CharacterId, LicenseType: String(field(body, 'type') || 'DRIVERS'),
    DisplayId: 'DL' + String(100000 + id).slice(-6), IssuedAt: isoDate(now), ExpiresAt: isoDate(expires),
    RevokedDate: null, SuspendedUntilDate: null,
  };
  db.licenses.push(l);
  return [200, licenseView(l)];
});

route('PUT', 'character/license/{licenseId}', ({ params, body }) => {
  const l = byId(db.licenses, 'LicenseId', params.licenseId);
  if (!l) return NOT_FOUND;
  const from = field(body, 'ValidFrom');
  const to = field(body, 'ValidTo');
  if (from !== undefined && isoDate(from)) l.IssuedAt = isoDate(from);
  if (to !== undefined) l.ExpiresAt = isoDate(to);
  l.RevokedDate = isoDate(field(body, 'RevokedDate'));
  l.SuspendedUntilDate = isoDate(field(body, 'SuspendedUntilDate'));
  return [200, licenseView(l)];
});

// vehicles
route('GET', 'vehicle/getByPlate/{plate}', ({ params }) => {
  const v = db.vehicles.find((x) => plateKey(x.Plate) === plateKey(params.plate));
  return v ? [200, vehicleView(v)] : NOT_FOUND;
});

function applyVehicleFields(v, body) {
  for (const k of ['Plate', 'VehicleModel', 'Colour']) {
    const val = field(body, k);
    if (val !== undefined && val !== null) v[k] = String(val).trim();
  }
  v.StolenFromDate = isoDate(field(body, 'StolenFromDate'));
}

route('POST', 'vehicle/register', ({ body }) => {
  const plate = plateKey(field(body, 'Plate'));
  if (!plate) return [400];
  if (db.vehicles.some((x) => plateKey(x.Plate) === plate)) return [409];
  const owner = byId(db.characters, 'CharacterId', field(body, 'OwnerId'));
  if (!owner) return NOT_FOUND;
  const v = { VehicleId: nextId(db.vehicles, 'VehicleId'), OwnerId: owner.CharacterId };
  applyVehicleFields(v, body);
  db.vehicles.push(v);
  return [200, vehicleView(v)];
});

route('PUT', 'vehicle/update/{id}', ({ params, body }) => {
  const v = byId(db.vehicles, 'VehicleId', params.id);
  if (!v) return NOT_FOUND;
  const plate = field(body, 'Plate');
  if (plate !== undefined && db.vehicles.some((x) => x !== v && plateKey(x.Plate) === plateKey(plate))) return [409];
  applyVehicleFields(v, body);
  return [200, vehicleView(v)];
});

route('DELETE', 'vehicle/delete/{id}', ({ params }) => {
  removeWhere(db.vehicles, (v) => v.VehicleId === Number(params.id));
  return [204];
});

// economy
route('GET', 'economy/getCharactersAccounts/{characterId}', ({ params }) =>
  [200, db.accounts.filter((a) => a.CharacterId === Number(params.characterId)).map(accountView)]);

route('POST', 'economy/account/create', ({ body }) => {
  const c = byId(db.characters, 'CharacterId', field(body, 'charId'));
  if (!c) return NOT_FOUND;
  const a = {
    BankAccountId: nextId(db.accounts, 'BankAccountId'), CharacterId: c.CharacterId,
    AccountName: String(field(body, 'accountName') || ''), FinancialInstitution: String(field(body, 'financialInstitution') || ''),
    Balance: roundMoney(Number(field(body, 'initialDeposit')) || 0),
  };
  db.accounts.push(a);
  return [200, accountView(a)];
});

route('PUT', 'economy/account/update/{id}', ({ params, body }) => {
  const a = byId(db.accounts, 'BankAccountId', params.id);
  if (!a) return NOT_FOUND;
  const name = field(body, 'name');
  if (name !== undefined && name !== null) a.AccountName = String(name);
  return [200, accountView(a)];
});

route('DELETE', 'economy/account/delete/{id}', ({ params }) => {
  removeWhere(db.accounts, (a) => a.BankAccountId === Number(params.id));
  return [204];
});

route('PUT', 'economy/account/modifyBalance/{id}/{modifier}', ({ params }) => {
  const a = byId(db.accounts, 'BankAccountId', params.id);
  const mod = Number(params.modifier);
  if (!a) return NOT_FOUND;
  if (!Number.isFinite(mod)) return [400];
  a.Balance = roundMoney((Number(a.Balance) || 0) + mod);
  return [200, a.Balance];
});

route('PUT', 'economy/cash/update/{characterId}/{modifier}', ({ params }) => {
  const c = byId(db.characters, 'CharacterId', params.characterId);
  const mod = Number(params.modifier);
  if (!c) return NOT_FOUND;
  if (!Number.isFinite(mod)) return [400];
  c.CashOnHand = roundMoney((Number(c.CashOnHand) || 0) + mod);
  return [200, c.CashOnHand];
});

// properties
route('GET', 'property/getAddresses', () => [200, db.addresses.map(addressView)]);
route('GET', 'property/getProperties', () => [200, db.properties.map(propertyView)]);
route('GET', 'property/ownerships/ownedBy/{characterId}', ({ params }) =>
  [200, db.ownerships.filter((o) => o.CharacterId === Number(params.characterId)).map(ownershipView)]);
route('GET', 'property/ownerships/byAddress/{addressId}', ({ params }) =>
  [200, db.ownerships.filter((o) => {
    const p = byId(db.properties, 'PropertyId', o.PropertyId);
    return p && p.AddressId === Number(params.addressId);
  }).map(ownershipView)]);
route('GET', 'property/ownerships/{id}', ({ params }) => {
  const o = byId(db.ownerships, 'CharacterPropertyId', params.id);
  return o ? [200, ownershipView(o)] : NOT_FOUND;
});

route('POST', 'property/ownership', ({ body }) => {
  const p = byId(db.properties, 'PropertyId', field(body, 'pid'));
  const c = byId(db.characters, 'CharacterId', field(body, 'cid'));
  if (!p || !c) return NOT_FOUND;
  const o = { CharacterPropertyId: nextId(db.ownerships, 'CharacterPropertyId'), CharacterId: c.CharacterId, PropertyId: p.PropertyId };
  db.ownerships.push(o);
  return [200, ownershipView(o)];
});

route('DELETE', 'property/ownership/{id}', ({ params }) => {
  removeWhere(db.ownerships, (o) => o.CharacterPropertyId === Number(params.id));
  return [204];
});

// area of patrol and patrol logs
route('GET', 'servers/aop/{serviceName}', ({ params }) =>
  [200, { Name: Object.prototype.hasOwnProperty.call(aop, params.serviceName) ? aop[params.serviceName] : 'Statewide' }]);

function patrolLog(kind, userId, characterId, serviceName) {
  db.patrolLogs.push({ kind, userId: Number(userId), characterId: characterId === null ? null : Number(characterId), serviceName, at: isoDate(new Date()) });
  console.log(['api patrol', kind, userId, characterId, serviceName].filter((x) => x !== null).join(' '));
  return [200, {}];
}
route('GET', 'cad/patrol/logs/start/{userId}/{serviceName}', ({ params: p }) => patrolLog('start', p.userId, null, p.serviceName));
route('GET', 'cad/patrol/logs/addEvent/{userId}/{characterId}/{serviceName}', ({ params: p }) => patrolLog('event', p.userId, p.characterId, p.serviceName));
route('GET', 'cad/patrol/logs/end/{userId}/{serviceName}', ({ params: p }) => patrolLog('end', p.userId, null, p.serviceName));

// ---------- HTTP plumbing ----------

function send(req, res, status, payload) {
  let text = '';
  if (payload !== undefined && payload !== null) {
    const plain = typeof payload === 'number' || typeof payload === 'string';
    text = plain ? String(payload) : JSON.stringify(payload);
    res.setHeader('Content-Type', plain ? 'text/plain; charset=utf-8' : 'application/json; charset=utf-8');
  }
  res.statusCode = status;
  res.setHeader('Content-Length', Buffer.byteLength(text));
  res.end(text);
  console.log(`api ${req.method} ${req.url} ${status}`);
}

function handle(req, res, rawBody) {
  const url = new URL(req.url, `http://${HOST}:${PORT}`);
  if (!url.pathname.startsWith('/api/')) return send(req, res, 404);
  if (req.headers['x-seltaria-fivemkey'] !== apiKey) return send(req, res, 401);

  const rel = url.pathname.slice('/api/'.length);
  for (const r of routes) {
    if (r.method !== req.method) continue;
    const m = r.rx.exec(rel);
    if (!m) continue;
    let body = {};
    const params = {};
    try {
      if (rawBody.trim()) body = JSON.parse(rawBody);
      r.names.forEach((n, i) => { params[n] = decodeURIComponent(m[i + 1]); });
    } catch {
      return send(req, res, 400);
    }
    const [status, payload] = r.handler({ params, query: url.searchParams, body });
    return send(req, res, status, payload);
  }
  return send(req, res, 404);
}

const server = http.createServer((req, res) => {
  const chunks = [];
  req.on('data', (c) => chunks.push(c));
  req.on('end', () => {
    try {
      handle(req, res, Buffer.concat(chunks).toString('utf8'));
    } catch (err) {
      console.error(err);
      if (!res.headersSent) send(req, res, 500);
    }
  });
});

// ---------- live map (socket.io) ----------

const io = new Server(server, { path: '/socket/', serveClient: false, cors: { origin: '*' } });

io.of('/livemap').on('connection', (socket) => {
  const query = socket.handshake.query || {};
  const serviceName = String(query.serviceName || '');
  if (String(query.apiKey || '') !== apiKey) {
    console.log(`livemap unauthorized ${serviceName}`);
    socket.emit('unauthorized', 'Invalid API key');
    setTimeout(() => socket.disconnect(), 50);
    return;
  }
  console.log(`livemap connected ${serviceName}`);
  socket.on('update', (payload) => console.log(`livemap update ${JSON.stringify(payload === undefined ? null : payload)}`));
  socket.on('drop players', (payload) => console.log(`livemap drop players ${JSON.stringify(payload === undefined ? null : payload)}`));
  socket.on('disconnect', (reason) => console.log(`livemap disconnected ${serviceName} ${reason}`));
});

server.on('error', (err) => {
  console.error(`api failed to listen on ${HOST}:${PORT}: ${err.message}`);
  process.exit(1);
});

server.listen(PORT, HOST, () => console.log(`api listening on ${HOST}:${PORT}`));

for (const sig of ['SIGINT', 'SIGTERM']) process.on(sig, () => process.exit(0));
