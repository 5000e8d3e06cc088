// Stand-in for the Face API's detect call (POST /face/v1.0/detect), which can't be reached from
// this machine. It finds and reads faces for real with @vladmandic/face-api and the models that its
// package ships (SSD MobileNet v1, 68-point landmarks, expressions, age and gender). No served model
// reads glasses or makeup, so every face gets glasses "NoGlasses" and makeup
// {eyeMakeup: false, lipMakeup: false}; hair, which the app doesn't show, is left out.
const http = require('http');
const path = require('path');
const crypto = require('crypto');
const jpeg = require('jpeg-js');
const tf = require('@tensorflow/tfjs');
const wasm = require('@tensorflow/tfjs-backend-wasm');
const faceapi = require('@vladmandic/face-api/dist/face-api.node-wasm.js');

const port = Number(process.env.PORT || 5000);
const modelFolder = path.join(__dirname, 'node_modules/@vladmandic/face-api/model');

function sendJson(response, status, body) {
  response.writeHead(status, { 'Content-Type': 'application/json; charset=utf-8' });
  response.end(JSON.stringify(body));
}

function sendError(response, status, code, message) {
  sendJson(response, status, { error: { code, message } });
}

function readBody(request) {
  return new Promise((resolve, reject) => {
    const chunks = [];
    request.on('data', (chunk) => chunks.push(chunk));
    request.on('end', () => resolve(Buffer.concat(chunks)));
    request.on('error', reject);
  });
}

function describe(face, attributes) {
  const box = face.detection.box;
  const expressions = face.expressions;
  const all = {
    age: Math.round(face.age * 10) / 10,
    gender: face.gender,
    smile: expressions.happy,
    emotion: {
      anger: expressions.angry,
      contempt: 0,
      disgust: expressions.disgusted,
      fear: expressions.fearful,
      happiness: expressions.happy,
      neutral: expressions.neutral,
      sadness: expressions.sad,
      surprise: expressions.surprised,
    },
    glasses: 'NoGlasses',
    makeup: { eyeMakeup: false, lipMakeup: false },
  };
  const faceAttributes = {};
  for (const name of attributes) {
    if (name in all) faceAttributes[name] = all[name];
  }
  return {
    faceId: crypto.randomUUID(),
    faceRectangle: { top: Math.round(box.y), left: Math.round(box.x), width: Math.round(box.width), height: Math.round(box.height) },
    faceAttributes,
  };
}

async function detect(request, response) {
  if (!request.headers['ocp-apim-subscription-key']) {
    sendError(response, 401, 'Unauthorized', 'Access denied: the Ocp-Apim-Subscription-Key header is missing.');
    return;
  }
  const body = await readBody(request);
  let image;
  try {
    image = jpeg.decode(body, { useTArray: true, formatAsRGBA: false });
  } catch (e) {
    sendError(response, 400, 'InvalidImage', 'Decoding error, image format unsupported.');
    return;
  }
  const attributes = (new URL(request.url, 'http://localhost').searchParams.get('returnFaceAttributes') || '').split(',');
  const tensor = tf.tensor3d(image.data, [image.height, image.width, 3], 'int32');
  try {
    const faces = await faceapi.detectAllFaces(tensor, new faceapi.SsdMobilenetv1Options())
      .withFaceLandmarks()
      .withFaceExpressions()
      .withAgeAndGender();
    sendJson(response, 200, faces.map((face) => describe(face, attributes)));
  } finally {
    tensor.dispose();
  }
}

async function main() {
  wasm.setWasmPaths(path.join(path.dirname(require.resolve('@tensorflow/tfjs-backend-wasm')), path.sep));
  await tf.setBackend('wasm');
  await tf.ready();
  await faceapi.nets.ssdMobilenetv1.loadFromDisk(modelFolder);
  await faceapi.nets.faceLandmark68Net.loadFromDisk(modelFolder);
  await faceapi.nets.faceExpressionNet.loadFromDisk(modelFolder);
  await faceapi.nets.ageGenderNet.loadFromDisk(modelFolder);

  const server = http.createServer((request, response) => {
    if (request.method === 'POST' && request.url.split('?')[0] === '/face/v1.0/detect') {
      detect(request, response).catch((e) => sendError(response, 500, 'InternalServerError', e.message));
    } else {
      sendError(response, 404, 'NotFound', 'Resource not found.');
    }
  });
  server.listen(port, '127.0.0.1', () => console.log(`Face API stand-in listening on http://127.0.0.1:${port}`));
}

main();
