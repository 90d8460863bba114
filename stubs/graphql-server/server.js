// Stand-in of the import service's GraphQL API: batches, objects and event subscriptions kept in memory.
'use strict';
const http = require('http');
const { WebSocketServer } = require('ws');
const { useServer } = require('graphql-ws/use/ws');
const { buildSchema, graphql } = require('graphql');

const port = Number(process.env.GRAPHQL_PORT || 4350);
const host = '127.0.0.1';

// Object types QueryById asks for, by their plural field; each record is kept by Id.
const OBJECT_TYPES = ['Job', 'Allocation', 'TaskDay', 'Resource', 'TimeEntry'];
const OBJECT_FIELDS = 'Id: Int Name: String Description: String Status: String Number: String ' +
  'StartDate: String EndDate: String Hours: Float Amount: Float JobId: Int ResourceId: Int';
const EVENTS = ['importEvent', ...OBJECT_TYPES.map((t) => t[0].toLowerCase() + t.slice(1) + 'Event')];
const plural = (type) => type[0].toLowerCase() + type.slice(1) + 's';

const schema = buildSchema(`
  input Filter { name: String! values: [String] }
  type Attachment { Id: Int Key: String }
  input AttachmentInput { Id: Int Key: String }
  type CxBatch { Id: Int Name: String ImportType: String Overwrite: Boolean ErrorMessage: String
    Attachments: [Attachment] SummaryMessage: String }
  input CxBatchInput { Id: Int Name: String ImportType: String Overwrite: Boolean ErrorMessage: String
    Attachments: [AttachmentInput] }
  type Dependency { Id: Int SourceMutationObjectType: String }
  type ObjectEvent { EventId: Int ObjectType: String Dependencies: [Dependency] }
  type ImportEvent { DomainName: String PackageName: String }
  ${OBJECT_TYPES.map((t) => `type ${t} { ${OBJECT_FIELDS} }`).join('\n')}
  type Query {
    cxBatchs(filters: [Filter]): [CxBatch]
    ${OBJECT_TYPES.map((t) => `${plural(t)}(filters: [Filter]): [${t}]`).join('\n')}
  }
  type Mutation { cxBatchs_onSave(data: [CxBatchInput]): [CxBatch] }
  type Subscription {
    importEvent: ImportEvent
    ${EVENTS.slice(1).map((e) => `${e}: [ObjectEvent]`).join('\n')}
  }
`);

const batches = new Map();
let nextBatchId = 1;
const objects = Object.fromEntries(OBJECT_TYPES.map((t) => [t, new Map()]));
// Each event's subscribers: their push function and the connection_init payload of their socket.
const listeners = Object.fromEntries(EVENTS.map((e) => [e, new Map()]));

// A record passes when, for every filter, its field's text is one of the filter's values.
function filtered(records, filters) {
  return [...records].filter((r) => (filters || []).every((f) => (f.values || []).includes(String(r[f.name]))));
}

function saveBatch(input) {
  const existing = input.Id ? batches.get(input.Id) : undefined;
  const batch = { ...(existing || {}), ...input, Id: existing ? existing.Id : nextBatchId++ };
  batches.set(batch.Id, batch);
  const action = existing ? 'updated' : 'created';
  batch.SummaryMessage = input.ErrorMessage
    ? `Batch ${batch.Name} ${action} with error: ${input.ErrorMessage}`
    : `Batch ${batch.Name} ${action} with ${(batch.Attachments || []).length} attachment(s)`;
  return batch;
}

// Yields each value pushed for one event until the subscriber leaves.
function eventStream(event, connectionParams) {
  const queue = [];
  let wake = null;
  let done = false;
  const push = (value) => { queue.push(value); if (wake) { wake(); wake = null; } };
  listeners[event].set(push, connectionParams || null);
  return {
    [Symbol.asyncIterator]() { return this; },
    async next() {
      while (!done && queue.length === 0) await new Promise((r) => { wake = r; });
      return done ? { value: undefined, done: true } : { value: { [event]: queue.shift() }, done: false };
    },
    async return() {
      done = true;
      listeners[event].delete(push);
      if (wake) wake();
      return { value: undefined, done: true };
    },
  };
}

const root = {
  cxBatchs: ({ filters }) => filtered(batches.values(), filters),
  cxBatchs_onSave: ({ data }) => (data || []).map(saveBatch),
};
for (const t of OBJECT_TYPES) root[plural(t)] = ({ filters }) => filtered(objects[t].values(), filters);
for (const e of EVENTS) root[e] = (args, ctx) => eventStream(e, ctx && ctx.connectionParams);

function readBody(req) {
  return new Promise((resolve, reject) => {
    let text = '';
    req.on('data', (c) => { text += c; });
    req.on('end', () => { try { resolve(text ? JSON.parse(text) : {}); } catch (e) { reject(e); } });
    req.on('error', reject);
  });
}

function send(res, status, body) {
  res.writeHead(status, { 'Content-Type': 'application/json' });
  res.end(JSON.stringify(body));
}

// POST /graphql runs a query or mutation; POST /push/<event> sends its body to that event's subscribers;
// PUT /objects/<Type> stores a record by Id; GET /state lists batches and, per event, the subscribers' init payloads.
const server = http.createServer(async (req, res) => {
  try {
    const path = req.url.split('?')[0];
    if (req.method === 'POST' && path === '/graphql') {
      const { query, variables, operationName } = await readBody(req);
      const result = await graphql({ schema, source: query, rootValue: root, variableValues: variables, operationName });
      return send(res, 200, result);
    }
    if (req.method === 'POST' && path.startsWith('/push/')) {
      const event = path.slice('/push/'.length);
      if (!listeners[event]) return send(res, 404, { error: `unknown event ${event}` });
      const payload = await readBody(req);
      for (const push of listeners[event].keys()) push(payload);
      return send(res, 200, { delivered: listeners[event].size });
    }
    if (req.method === 'PUT' && path.startsWith('/objects/')) {
      const type = path.slice('/objects/'.length);
      if (!objects[type]) return send(res, 404, { error: `unknown type ${type}` });
      const record = await readBody(req);
      objects[type].set(record.Id, record);
      return send(res, 200, record);
    }
    if (req.method === 'GET' && path === '/state') {
      const subscribers = Object.fromEntries(EVENTS.map((e) => [e, [...listeners[e].values()]]));
      return send(res, 200, { batches: [...batches.values()], subscribers });
    }
    send(res, 404, { error: 'not found' });
  } catch (e) {
    send(res, 400, { error: String(e.message || e) });
  }
});

const wss = new WebSocketServer({ server, path: '/graphql' });
useServer({ schema, roots: { subscription: root }, context: (ctx) => ctx }, wss);

server.listen(port, host, () => console.log(`GraphQL stand-in on http://${host}:${port}/graphql`));
